using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for SplashScreenView.xaml
	/// </summary>
	public partial class SplashScreenView : UserControl {
		/// <summary>
		/// This creates the labels, the buttons and the FullError box from the XAML.
		/// </summary>
		public SplashScreenView() {
			InitializeComponent();
		}
	}
}
