using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for TurnoutsAndTradesListView.xaml
	/// </summary>
	public partial class TurnoutsAndTradesListView : UserControl {
		/// <summary>
		/// This creates the filter checkboxes, the action buttons and the Event list named in the
		/// XAML.
		/// </summary>
		public TurnoutsAndTradesListView() {
			InitializeComponent();
		}
	}
}
