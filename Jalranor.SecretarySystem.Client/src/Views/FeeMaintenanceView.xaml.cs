/*
 * Code-behind of a WPF user control; the constructor does nothing but call InitializeComponent on
 * its markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for FeeMaintenanceView.xaml
    /// </summary>
    public partial class FeeMaintenanceView : UserControl
    {
        public FeeMaintenanceView()
        {
            InitializeComponent();
        }
    }
}
