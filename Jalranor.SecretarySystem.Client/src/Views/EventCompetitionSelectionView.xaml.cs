/*
 * Code-behind of a WPF user control whose constructor only calls InitializeComponent to create the
 * elements its markup declares.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for EventCompetitionSelectionView.xaml
    /// </summary>
    public partial class EventCompetitionSelectionView : UserControl
    {
        public EventCompetitionSelectionView()
        {
            InitializeComponent();
        }
    }
}
