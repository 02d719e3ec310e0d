/*
 * Code-behind for the NFR report email view, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    public partial class EmailNFRReportView : UserControl
    {
        public EmailNFRReportView()
        {
            InitializeComponent();
        }
    }
}
