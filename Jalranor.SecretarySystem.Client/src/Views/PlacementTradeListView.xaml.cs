/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PlacementTradeListView : UserControl
    {
        public PlacementTradeListView()
        {
            InitializeComponent();
        }
    }
}
