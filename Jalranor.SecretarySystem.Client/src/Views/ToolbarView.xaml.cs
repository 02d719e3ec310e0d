using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for ToolbarView.xaml
	/// </summary>
	public partial class ToolbarView : UserControl {
		/// <summary>
		/// This creates the toolbar buttons, each of which calls the method of its own name.
		/// </summary>
		public ToolbarView() {
			InitializeComponent();
		}
	}
}
