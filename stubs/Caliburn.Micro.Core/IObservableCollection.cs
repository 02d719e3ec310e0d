// Stands in for Caliburn.Micro 3's IObservableCollection<T> (package not served here).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Caliburn.Micro
{
    /// <summary>
    /// A list that raises collection and property change notices and adds or removes many items at
    /// once.
    /// </summary>
    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds the items with one change notice.
        /// </summary>
        void AddRange(IEnumerable<T> items);

        /// <summary>
        /// Removes the items with one change notice.
        /// </summary>
        void RemoveRange(IEnumerable<T> items);

        /// <summary>
        /// Tells the bindings that the whole collection has changed.
        /// </summary>
        void Refresh();
    }
}
