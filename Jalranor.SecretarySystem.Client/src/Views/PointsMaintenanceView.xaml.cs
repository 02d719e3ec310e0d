/*
 * Code-behind for a user control whose constructor only builds the XAML-defined content; no other
 * behavior lives here.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for PointsMaintenanceView.xaml
    /// </summary>
    public partial class PointsMaintenanceView : UserControl
    {
        public PointsMaintenanceView()
        {
            InitializeComponent();
        }
    }
}
