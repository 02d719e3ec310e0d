/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content, with no event
 * handlers or other logic in this class.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.ViewModels;
using ToastNotifications.Messages;
using ToastNotifications.Position;

using PasswordBox = System.Windows.Controls.PasswordBox;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class LoginView : UserControl
	{
		public LoginView()
		{
			InitializeComponent();
		}
	}
}
