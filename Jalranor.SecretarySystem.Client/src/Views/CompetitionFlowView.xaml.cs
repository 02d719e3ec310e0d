/*
 * Code-behind of a WPF user control; its constructor only calls InitializeComponent to build the
 * markup's content.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for CompetitionFlowView.xaml
    /// </summary>
    public partial class CompetitionFlowView : UserControl
    {
        public CompetitionFlowView()
        {
            InitializeComponent();
        }
    }
}
