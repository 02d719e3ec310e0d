/*
 * WPF user control code-behind whose constructor only loads the markup's content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for FeeConfigurationView.xaml
    /// </summary>
    public partial class FeeConfigurationView : UserControl
    {
        public FeeConfigurationView()
        {
            InitializeComponent();
        }
    }
}
