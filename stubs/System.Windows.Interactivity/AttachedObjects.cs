// Stands in for System.Windows.Interactivity's attached objects (package not served here):
// IAttachedObject, Behavior, Behavior<T>, TriggerBase, TriggerBase<T> and TriggerAction.
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An object that is attached to one element at a time.
    /// </summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// Shared attach and detach work of behaviors, triggers and actions: checks the element's
    /// type, remembers it and calls OnAttached / OnDetaching. Being Freezable, they take part in
    /// the element's bindings (DataContext).
    /// </summary>
    public abstract class AttachedObjectBase : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal AttachedObjectBase(Type associatedType)
        {
            _associatedType = associatedType;
        }

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        protected DependencyObject AssociatedObject => _associatedObject;

        public virtual void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException($"{GetType().Name} is already attached to another element.");
            }
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public virtual void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        /// <summary>
        /// Called after the object is attached; AssociatedObject is set.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the object is detached; AssociatedObject is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior : AttachedObjectBase
    {
        internal Behavior(Type associatedType)
            : base(associatedType)
        {
        }
    }

    /// <summary>
    /// A behavior for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// Something a trigger does when it fires.
    /// </summary>
    public abstract class TriggerAction : AttachedObjectBase
    {
        protected TriggerAction()
            : base(typeof(DependencyObject))
        {
        }

        /// <summary>
        /// Does the action.
        /// </summary>
        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }
    }

    /// <summary>
    /// Fires its actions when something happens on the element it is attached to.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObjectBase
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase(Type associatedType)
            : base(associatedType)
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        public override void Attach(DependencyObject dependencyObject)
        {
            base.Attach(dependencyObject);
            Actions.Attach(dependencyObject);
        }

        public override void Detach()
        {
            base.Detach();
            Actions.Detach();
        }

        /// <summary>
        /// Runs each of the trigger's actions with the parameter.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// A trigger for elements of type T.
    /// </summary>
    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
