using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ManualPayoutView.xaml
    /// </summary>
    public partial class ManualPayoutView : UserControl
    {
        public ManualPayoutView()
        {
            InitializeComponent();
        }
    }
}
