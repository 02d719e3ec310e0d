using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for SelectRodeoView.xaml
	/// </summary>
	public partial class SelectRodeoView : UserControl {
		/// <summary>
		/// This creates SelectRodeoGrid and ErrorBlock, which are looked up by their x:Name.
		/// </summary>
		public SelectRodeoView() {
			this.InitializeComponent();
		}
	}
}
