/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PayoffPurseView : UserControl
	{
		public PayoffPurseView()
		{
			InitializeComponent();
		}
	}
}
