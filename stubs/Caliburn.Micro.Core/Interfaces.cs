// Stands in for Caliburn.Micro 3's screen interfaces (package not served here).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// A model that keeps the views it is shown in.
    /// </summary>
    public interface IViewAware
    {
        event EventHandler<ViewAttachedEventArgs> ViewAttached;

        void AttachView(object view, object context = null);

        object GetView(object context = null);
    }

    /// <summary>
    /// A model that has a parent (its conductor).
    /// </summary>
    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }

        event EventHandler<ActivationEventArgs> Activated;

        void Activate();
    }

    public interface IDeactivate
    {
        event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

        event EventHandler<DeactivationEventArgs> Deactivated;

        void Deactivate(bool close);
    }

    /// <summary>
    /// A model that is asked before it is closed.
    /// </summary>
    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    /// <summary>
    /// A model that can ask to be closed.
    /// </summary>
    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose
    {
    }

    /// <summary>
    /// A model that activates and deactivates other models.
    /// </summary>
    public interface IConductor
    {
        void ActivateItem(object item);

        void DeactivateItem(object item, bool close);
    }

    public class ViewAttachedEventArgs : EventArgs
    {
        public object View { get; set; }

        public object Context { get; set; }
    }

    public class ActivationEventArgs : EventArgs
    {
        /// <summary>
        /// True when this activation also initialized the model.
        /// </summary>
        public bool WasInitialized { get; set; }
    }

    public class DeactivationEventArgs : EventArgs
    {
        /// <summary>
        /// True when the model is being closed, not only deactivated.
        /// </summary>
        public bool WasClosed { get; set; }
    }
}
