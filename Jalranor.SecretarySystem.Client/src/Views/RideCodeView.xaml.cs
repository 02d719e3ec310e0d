using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RideCodeView.xaml
    /// </summary>
    public partial class RideCodeView : UserControl
    {
        /// <summary>
        /// Elements declared in the XAML are created by this call.
        /// </summary>
        public RideCodeView()
        {
            InitializeComponent();
        }
    }
}
