/*
 * Code-behind of a WPF user control; the constructor only builds the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ContractorStockView.xaml
    /// </summary>
    public partial class ContractorStockView : UserControl
    {
        public ContractorStockView()
        {
            InitializeComponent();
        }
    }
}
