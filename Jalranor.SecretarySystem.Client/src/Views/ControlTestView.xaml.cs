using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ControlTestView.xaml
    /// </summary>
    public partial class ControlTestView : UserControl
    {
        /// <summary>
        /// Builds the control test screen from its XAML; no other setup is done here.
        /// </summary>
        public ControlTestView()
        {
            InitializeComponent();
        }
    }
}
