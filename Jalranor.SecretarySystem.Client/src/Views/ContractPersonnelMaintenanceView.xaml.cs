/*
 * Code-behind for a user control that adds no logic of its own; constructing it only loads the
 * content declared in its XAML.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ContractPersonnelMaintenanceView.xaml
    /// </summary>
    public partial class ContractPersonnelMaintenanceView : UserControl
    {
        public ContractPersonnelMaintenanceView()
        {
            InitializeComponent();
        }
    }
}
