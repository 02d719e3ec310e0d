/*
 * Code-behind that only loads the menu's XAML layout.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            this.InitializeComponent();
        }
    }
}
