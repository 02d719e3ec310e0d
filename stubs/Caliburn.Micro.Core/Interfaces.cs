// Stands in for Caliburn.Micro 3's screen interfaces (package not served here).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// A model that keeps the views it is shown in.
    /// </summary>
    public interface IViewAware
    {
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

        void Activate();
    }

    public interface IDeactivate
    {
        event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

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
    /// A model that deactivates (and closes) the models it conducts.
    /// </summary>
    public interface IConductor
    {
        void DeactivateItem(object item, bool close);
    }

    public class DeactivationEventArgs : EventArgs
    {
    }
}
