using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for StockView.xaml
	/// </summary>
	public partial class StockView : UserControl {
		/// <summary>
		/// This creates the stock fields, which are bound to the view model by x:Name.
		/// </summary>
		public StockView() {
			this.InitializeComponent();
		}
	}
}
