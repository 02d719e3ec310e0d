/*
 * Code-behind for a user control: the constructor builds the XAML-declared content, and the class
 * holds no fields or state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RodeoDownloadView.xaml
    /// </summary>
    public partial class RodeoDownloadView : UserControl
    {
        public RodeoDownloadView()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
