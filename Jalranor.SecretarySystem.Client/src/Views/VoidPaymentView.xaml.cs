using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for VoidPaymentView.xaml
    /// </summary>
    public partial class VoidPaymentView : UserControl
    {
        public VoidPaymentView()
        {
            InitializeComponent();
        }
    }
}
