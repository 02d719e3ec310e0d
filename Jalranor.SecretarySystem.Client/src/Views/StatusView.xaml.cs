using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for StatusView.xaml
	/// </summary>
	public partial class StatusView : UserControl {
		/// <summary>
		/// This creates the four status text blocks, which are bound by name.
		/// </summary>
		public StatusView() {
			this.InitializeComponent();
		}
	}
}
