/*
 * Code-behind for a user control; the constructor only loads its XAML-declared content and adds no
 * further behavior.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ContractorMaintenanceView.xaml
    /// </summary>
    public partial class ContractorMaintenanceView : UserControl
    {
        public ContractorMaintenanceView()
        {
            InitializeComponent();
        }
    }
}
