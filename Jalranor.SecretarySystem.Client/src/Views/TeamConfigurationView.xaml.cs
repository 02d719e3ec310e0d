using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for TeamConfigurationView.xaml
	/// </summary>
	public partial class TeamConfigurationView : UserControl {
		/// <summary>
		/// This builds the four-column team layout and its named lists and grids.
		/// </summary>
		public TeamConfigurationView() {
			InitializeComponent();
		}
	}
}
