/*
 * Code-behind of a WPF user control whose constructor only calls InitializeComponent to load what
 * its markup declares.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for FlowConfigurationView.xaml
    /// </summary>
    public partial class FlowConfigurationView : UserControl
    {
        public FlowConfigurationView()
        {
            InitializeComponent();
        }
    }
}
