/*
 * WPF user control code-behind with no logic beyond InitializeComponent, which loads the layout
 * from its markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for EventConfigurationView.xaml
    /// </summary>
    public partial class EventConfigurationView : UserControl
    {
        public EventConfigurationView()
        {
            InitializeComponent();
        }
    }
}
