/*
 * WPF user control code-behind: InitializeComponent in the constructor builds the declared layout,
 * and there is no other logic.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for FinancialConfigurationView.xaml
    /// </summary>
    public partial class FinancialConfigurationView : UserControl
    {
        public FinancialConfigurationView()
        {
            InitializeComponent();
        }
    }
}
