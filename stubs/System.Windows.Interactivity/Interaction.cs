// Stands in for System.Windows.Interactivity's Interaction and its collections (package not
// served here): <i:Interaction.Behaviors> on an element, and the actions of a trigger.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A collection that attaches its items to the element it belongs to, including items added
    /// later.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _attached = new List<T>();
        private DependencyObject _associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject))
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }
            _associatedObject = dependencyObject;
            foreach (var item in this)
            {
                AttachItem(item);
            }
        }

        public void Detach()
        {
            foreach (var item in _attached.ToList())
            {
                item.Detach();
            }
            _attached.Clear();
            _associatedObject = null;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null)
            {
                return;
            }

            // Items no longer in the collection are detached, new ones attached.
            foreach (var item in _attached.Where(i => !Contains(i)).ToList())
            {
                item.Detach();
                _attached.Remove(item);
            }
            foreach (var item in this.Where(i => !_attached.Contains(i)).ToList())
            {
                AttachItem(item);
            }
        }

        private void AttachItem(T item)
        {
            item.Attach(_associatedObject);
            _attached.Add(item);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
    }

    /// <summary>
    /// The Behaviors of an element.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name, so XAML adds to the collection GetBehaviors gives rather
        // than setting a new one.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnCollectionChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as IAttachedObject)?.Detach();
            (e.NewValue as IAttachedObject)?.Attach(d);
        }
    }
}
