/*
 * Code-behind for a WPF user control holding a data grid, which loads its XAML and clears the
 * grid's selection whenever a row edit ends.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Extensions;
using Jalranor.SecretarySystem.Client.ViewModels;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PayoutOverrideListView : UserControl
    {
        
        public PayoutOverrideListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs as a row edit ends, whether committed or cancelled, and clears the grid's selection
        /// so no row stays selected afterward.
        /// </summary>
        private void PerformanceDataGrid_OnRowEditEnding ( object sender, DataGridRowEditEndingEventArgs e )
        {
            ( sender as DataGrid ).SelectedItem = null;
        }
    }
}
