using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RodeoUploadView.xaml
    /// </summary>
    public partial class RodeoUploadView : UserControl
    {
        public RodeoUploadView()
        {
            InitializeComponent();
        }
    }
}
