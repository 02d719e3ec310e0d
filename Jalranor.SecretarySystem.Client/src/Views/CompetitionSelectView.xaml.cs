/*
 * WPF user control code-behind whose constructor does nothing but call InitializeComponent to load
 * its declared layout.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for CompetitionSelectView.xaml
    /// </summary>
    public partial class CompetitionSelectView : UserControl
    {
        public CompetitionSelectView()
        {
            InitializeComponent();
        }
    }
}
