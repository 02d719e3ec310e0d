/*
 * WPF user control code-behind whose constructor only builds its markup's content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for StockAssignmentsView.xaml
    /// </summary>
    public partial class StockAssignmentsView : UserControl
    {
        public StockAssignmentsView()
        {
            InitializeComponent();
        }
    }
}
