/*
 * Code-behind for a user control: its constructor builds the visual tree declared in the paired
 * XAML markup, and the class adds no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RerideSelectionView.xaml
    /// </summary>
    public partial class RerideSelectionView : UserControl
    {
        public RerideSelectionView()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
