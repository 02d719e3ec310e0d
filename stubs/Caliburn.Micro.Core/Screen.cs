// Stands in for Caliburn.Micro 3's Screen (package not served here).
using System;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// A view model with a life cycle: initialized on its first activation, activated and
    /// deactivated by its conductor or window, and closed through TryClose.
    /// </summary>
    public class Screen : ViewAware, IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IChild
    {
        /// <summary>
        /// Set by the WPF part: given the screen and one of its views, closes the window that was
        /// opened for the screen (with the dialog result when it was shown as a dialog) and
        /// returns true when there was one to close.
        /// </summary>
        public static Func<object, object, bool?, bool> CloseView { get; set; }

        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;
        private object _parent;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

        /// <summary>
        /// The name shown for this screen; a window shows it as its title.
        /// </summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }

        /// <summary>
        /// The conductor of this screen, if any.
        /// </summary>
        public virtual object Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                NotifyOfPropertyChange(nameof(Parent));
            }
        }

        void IActivate.Activate()
        {
            if (IsActive)
            {
                return;
            }

            _isInitialized = true;
            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(close && _isInitialized))
            {
                return;
            }

            AttemptingDeactivation?.Invoke(this, new DeactivationEventArgs());
            IsActive = false;
            OnDeactivate(close);

            if (close)
            {
                // A closed screen gets new views when it is shown again.
                Views.Clear();
            }
        }

        /// <summary>
        /// Asks whether the screen may close; a screen that can always close answers true.
        /// </summary>
        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>
        /// Closes the screen: through its conductor when it has one, else by closing the window
        /// that shows it (a dialog returns dialogResult), else by deactivating it.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                conductor.DeactivateItem(this, true);
                return;
            }

            var closeView = CloseView;
            if (closeView != null && Views.Values.ToList().Any(view => closeView(this, view, dialogResult)))
            {
                return;
            }

            ((IDeactivate)this).Deactivate(true);
        }

        /// <summary>
        /// Called on each activation.
        /// </summary>
        protected virtual void OnActivate()
        {
        }

        /// <summary>
        /// Called on each deactivation; close is true when the screen is closed.
        /// </summary>
        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}
