using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views {
	/// <summary>
	/// Interaction logic for SectionConfigurationView.xaml
	/// </summary>
	public partial class SectionConfigurationView : UserControl {
		/// <summary>
		/// This builds the bracket, the section combo and the spinner named in the XAML.
		/// </summary>
		public SectionConfigurationView() {
			InitializeComponent();
		}
	}
}
