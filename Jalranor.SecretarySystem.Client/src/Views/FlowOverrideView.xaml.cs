/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.Extensions;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class FlowOverrideView : UserControl
    {
        public FlowOverrideView()
        {
            InitializeComponent();
        }
    }
}
