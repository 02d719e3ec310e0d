using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for EventFlowShellView.xaml
	/// </summary>
	public partial class EventFlowShellView : UserControl {
		/// <summary>
		/// The named buttons are created here; their x:Name values must match the bound view model
		/// methods.
		/// </summary>
		public EventFlowShellView() {
			this.InitializeComponent();
		}
	}
}
