/*
 * WPF user control code-behind: the constructor just calls InitializeComponent, so all content
 * comes from its markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for EmailReportSettingsView.xaml
    /// </summary>
    public partial class EmailReportSettingsView : UserControl
    {
        public EmailReportSettingsView()
        {
            InitializeComponent();
        }
    }
}
