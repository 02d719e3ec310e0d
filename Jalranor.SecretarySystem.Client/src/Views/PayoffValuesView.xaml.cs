/*
 * Code-behind for a WPF user control that only initializes its XAML content.
 */
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PayoffValuesView : UserControl
	{
		public PayoffValuesView()
		{
			InitializeComponent();
		}
	}
}
