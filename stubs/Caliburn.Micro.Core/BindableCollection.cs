// Stands in for Caliburn.Micro 3's BindableCollection<T> (package not served here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// An observable collection whose changes are made, and announced, on the UI thread, so view
    /// models may fill it from background work.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        /// <summary>
        /// True while AddRange or RemoveRange works, so one notice is raised at the end.
        /// </summary>
        private bool _suppressNotifications;

        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() =>
            {
                _suppressNotifications = true;
                try
                {
                    // The items are read here, on the UI thread, so a lazy query runs after any
                    // Clear that came before.
                    foreach (var item in items)
                    {
                        base.InsertItem(Count, item);
                    }
                }
                finally
                {
                    _suppressNotifications = false;
                }
                RaiseReset();
            });
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() =>
            {
                _suppressNotifications = true;
                try
                {
                    // The items are listed first, as they may be a query over this collection.
                    foreach (var item in items.ToList())
                    {
                        var index = IndexOf(item);
                        if (index >= 0)
                        {
                            base.RemoveItem(index);
                        }
                    }
                }
                finally
                {
                    _suppressNotifications = false;
                }
                RaiseReset();
            });
        }

        public void Refresh()
        {
            Execute.OnUIThread(RaiseReset);
        }

        protected override void InsertItem(int index, T item)
        {
            Execute.OnUIThread(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Execute.OnUIThread(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Execute.OnUIThread(() => base.RemoveItem(index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Execute.OnUIThread(() => base.ClearItems());
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotifications)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppressNotifications)
            {
                base.OnPropertyChanged(e);
            }
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
