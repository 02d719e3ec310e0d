using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for AppearanceFeeView.xaml
    /// </summary>
    public partial class AppearanceFeeView : UserControl
    {
        public AppearanceFeeView()
        {
            InitializeComponent();
        }
    }
}
