using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    /// <summary>
    /// The data grid sorting behavior
    /// </summary>
    public static class DataGridSortingBehavior
    {
        #region Public Methods

        /// <summary>
        /// Sets the use binding to sort.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetUseBindingToSort(DependencyObject element, bool value)
        {
            element.SetValue(UseBindingToSortProperty, value);
        }

        #endregion Public Methods

        #region Public fields

        /// <summary>
        /// The use binding to sort property
        /// </summary>
        public static readonly DependencyProperty UseBindingToSortProperty =
            DependencyProperty.RegisterAttached(
                "UseBindingToSort",
                typeof(bool),
                typeof(DataGridSortingBehavior),
                new PropertyMetadata(GridSortPropertyChanged));

        #endregion Public fields

        #region Private Methods

        /// <summary>
        /// Handles a change of the use binding to sort property.
        /// </summary>
        /// <param name="elem">The elem.</param>
        /// <param name="e">The e.</param>
        private static void GridSortPropertyChanged(DependencyObject elem, DependencyPropertyChangedEventArgs e)
        {
            if (elem is DataGrid grid)
            {
                if ((bool)e.NewValue)
                {
                    // Setting true twice subscribes the handler twice, so each click would flip
                    // the direction twice and leave it unchanged.
                    grid.Sorting += grid_Sorting;
                }
                else
                {
                    // Removing the handler is harmless when it was never added.
                    grid.Sorting -= grid_Sorting;
                }
            }
        }

        /// <summary>
        /// Grids the sorting.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private static void grid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column is DataGridTextColumn column)
            {
                var dataGrid = (DataGrid)sender;
                // Only a plain Binding with a converter is sorted here; columns without one fall
                // through to the grid's default sorting.
                IValueConverter converter = null;

                if (column.Binding != null)
                {
                    if (column.Binding is Binding binding)
                    {
                        if (binding.Converter != null)
                        {
                            converter = binding.Converter;
                        }
                    }
                }

                if (converter != null)
                {
                    // Marking the event handled stops the grid's own sort on the raw bound value,
                    // so only the converter-based comparer below applies.
                    e.Handled = true;
                    // Any state other than Ascending, including null on the first click, sorts
                    // ascending; so clicks alternate ascending, descending, ascending.
                    var direction = column.SortDirection != System.ComponentModel.ListSortDirection.Ascending ?
                            System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
                    column.SortDirection = direction;
                    // The cast assumes the default view of the items source is a
                    // ListCollectionView, which holds for list sources; any other view type makes
                    // this cast throw.
                    var lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                    lcv.CustomSort = new ComparerWithComparer(converter, direction);
                }
            }
        }

        #endregion Private Methods
    }
}
