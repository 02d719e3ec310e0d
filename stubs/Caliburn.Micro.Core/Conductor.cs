// Stands in for Caliburn.Micro 3's Conductor<T> (package not served here).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// A screen with one active item: activating another item closes the one before it, once that
    /// one agrees to close. The item is activated and deactivated with the conductor.
    /// </summary>
    public class Conductor<T> : Screen, IConductor where T : class
    {
        private T _activeItem;

        /// <summary>
        /// The item shown now; setting it activates the item.
        /// </summary>
        public T ActiveItem
        {
            get { return _activeItem; }
            set { ActivateItem(value); }
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(_activeItem))
            {
                if (IsActive)
                {
                    (item as IActivate)?.Activate();
                }
                return;
            }

            AskCanClose(_activeItem, canClose =>
            {
                if (canClose)
                {
                    ChangeActiveItem(item);
                }
            });
        }

        /// <summary>
        /// Deactivates the item; with close, asks it first and, when it is the active item, leaves
        /// no item active.
        /// </summary>
        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null)
            {
                return;
            }

            if (!close)
            {
                (item as IDeactivate)?.Deactivate(false);
                return;
            }

            AskCanClose(item, canClose =>
            {
                if (!canClose)
                {
                    return;
                }
                if (item.Equals(_activeItem))
                {
                    ChangeActiveItem(null);
                }
                else
                {
                    (item as IDeactivate)?.Deactivate(true);
                    LeaveParent(item);
                }
            });
        }

        /// <summary>
        /// The conductor may close when its active item may.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            AskCanClose(_activeItem, callback);
        }

        protected override void OnActivate()
        {
            (_activeItem as IActivate)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (_activeItem as IDeactivate)?.Deactivate(close);
        }

        void IConductor.DeactivateItem(object item, bool close)
        {
            DeactivateItem((T)item, close);
        }

        private void ChangeActiveItem(T newItem)
        {
            (_activeItem as IDeactivate)?.Deactivate(true);
            LeaveParent(_activeItem);

            if (newItem is IChild child)
            {
                child.Parent = this;
            }

            _activeItem = newItem;
            if (IsActive)
            {
                (newItem as IActivate)?.Activate();
            }
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        /// <summary>
        /// A closed item is no longer conducted here, so its own TryClose closes its window the
        /// next time it is shown in one.
        /// </summary>
        private void LeaveParent(T item)
        {
            if (item is IChild child && ReferenceEquals(child.Parent, this))
            {
                child.Parent = null;
            }
        }

        private static void AskCanClose(T item, Action<bool> callback)
        {
            if (item is IGuardClose guard)
            {
                guard.CanClose(callback);
            }
            else
            {
                callback(true);
            }
        }
    }
}
