// Stands in for Caliburn.Micro 3's EventAggregator (package not served here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>
    /// Delivers each published message to every live subscriber that implements IHandle&lt;T&gt; or
    /// IHandleWithTask&lt;T&gt; for the message's type or a type it derives from. Subscribers are
    /// held by weak references, so a view model that is let go stops receiving messages.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// The handle methods of each subscriber type, by the message type they take.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, KeyValuePair<Type, MethodInfo>[]> HandlerMethods =
            new ConcurrentDictionary<Type, KeyValuePair<Type, MethodInfo>[]>();

        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (_subscribers)
            {
                if (_subscribers.Any(s => ReferenceEquals(s.Target, subscriber)))
                {
                    return;
                }
                _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => ReferenceEquals(s.Target, subscriber) || !s.IsAlive);
            }
        }

        public void Publish(object message, Action<System.Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (marshal == null)
            {
                throw new ArgumentNullException(nameof(marshal));
            }

            List<object> targets;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => !s.IsAlive);
                targets = _subscribers.Select(s => s.Target).Where(t => t != null).ToList();
            }

            var messageType = message.GetType();
            marshal(() =>
            {
                foreach (var target in targets)
                {
                    foreach (var handler in GetHandlerMethods(target.GetType()))
                    {
                        if (handler.Key.IsAssignableFrom(messageType))
                        {
                            Invoke(handler.Value, target, message);
                        }
                    }
                }
            });
        }

        private static void Invoke(MethodInfo method, object target, object message)
        {
            try
            {
                // A task-returning handler is started here and runs on; publishing does not wait
                // for it.
                method.Invoke(target, new[] { message });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static KeyValuePair<Type, MethodInfo>[] GetHandlerMethods(Type subscriberType)
        {
            return HandlerMethods.GetOrAdd(subscriberType, type => type.GetInterfaces()
                .Where(i => i.IsGenericType &&
                    (i.GetGenericTypeDefinition() == typeof(IHandle<>) ||
                     i.GetGenericTypeDefinition() == typeof(IHandleWithTask<>)))
                .Select(i => new KeyValuePair<Type, MethodInfo>(
                    i.GetGenericArguments()[0],
                    i.GetMethod(nameof(IHandle<object>.Handle))))
                .ToArray());
        }
    }
}
