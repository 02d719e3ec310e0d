/*
 * Code-behind of a WPF user control; its constructor calls InitializeComponent and nothing else,
 * leaving all content to markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for EventSelectionOverrideView.xaml
    /// </summary>
    public partial class EventSelectionOverrideView : UserControl
    {
        public EventSelectionOverrideView()
        {
            InitializeComponent();
        }
    }
}
