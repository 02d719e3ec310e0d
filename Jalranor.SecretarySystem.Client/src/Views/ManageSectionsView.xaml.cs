using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
	/// <summary>
	/// Interaction logic for ManageSectionsView.xaml
	/// </summary>
	public partial class ManageSectionsView : UserControl
	{
		public ManageSectionsView()
		{
			InitializeComponent();
		}
	}
}
