/*
 * Code-behind for a WPF user control that loads its XAML content and then moves keyboard focus to
 * the judges data grid.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.Extensions;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class JudgesSheetView : UserControl
	{
		public JudgesSheetView()
		{
			InitializeComponent();
		}
		
		private void JudgesDataGrid_Loaded ( object sender, RoutedEventArgs e )
		{
			// Moving focus here lets the user type into the grid without clicking it first.
			this.JudgesDataGrid.Focus ();
		}
		
	}
}
