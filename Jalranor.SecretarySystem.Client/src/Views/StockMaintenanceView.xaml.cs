/*
 * Code-behind for a user control that puts keyboard focus on its stock data grid once that grid
 * has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for StockMaintenanceView.xaml
	/// </summary>
	public partial class StockMaintenanceView : UserControl {
		public StockMaintenanceView() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Focus is set here because the grid cannot take focus until it has loaded.
		/// </summary>
		private void StockDataGrid_Loaded(object sender, RoutedEventArgs e) {
			StockDataGrid.Focus();
		}
	}
}
