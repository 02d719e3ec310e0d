using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ExportSelectView.xaml
    /// </summary>
    public partial class ExportSelectView : UserControl
    {
        public ExportSelectView()
        {
            InitializeComponent();
        }
    }
}
