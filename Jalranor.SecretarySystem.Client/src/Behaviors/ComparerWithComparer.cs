/*
 * Sorts objects by their converted form. Both values go through the supplied converter using the
 * current thread's culture, the default comparer compares the two results, and the sign is flipped
 * for descending order.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections;
using System.Threading;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    class ComparerWithComparer : IComparer
    {
        private IValueConverter converter;
        private ListSortDirection direction;

        public ComparerWithComparer(IValueConverter converter, ListSortDirection direction)
        {
            this.converter = converter;
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            var dx = converter.Convert(x, typeof(string), null, Thread.CurrentThread.CurrentCulture);
            var dy = converter.Convert(y, typeof(string), null, Thread.CurrentThread.CurrentCulture);
            if (direction == ListSortDirection.Ascending)
            {
                return Comparer.Default.Compare(dx, dy);
            }
            // Negating swaps the order: a pair that gives -1 when ascending gives 1 here, so the
            // larger converted value sorts first.
            return Comparer.Default.Compare(dx, dy) * -1;
        }
    }
}
