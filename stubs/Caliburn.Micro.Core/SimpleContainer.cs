// Stands in for Caliburn.Micro 3's SimpleContainer (package not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>
    /// A small dependency container: services are registered by type (and optional key) as
    /// singletons or per request, and built by constructor injection through the
    /// constructor with the most parameters.
    /// </summary>
    public class SimpleContainer
    {
        private readonly List<Registration> _registrations = new List<Registration>();

        public SimpleContainer Singleton<TService, TImplementation>(string key = null)
            where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TService, TImplementation>(string key = null)
            where TImplementation : TService
        {
            RegisterPerRequest(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        /// <summary>
        /// Every resolve builds a new instance.
        /// </summary>
        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            RegisterHandler(service, key, container => container.BuildInstance(implementation));
        }

        /// <summary>
        /// The first resolve builds the instance; later ones return it.
        /// </summary>
        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            var sync = new object();
            RegisterHandler(service, key, container =>
            {
                lock (sync)
                {
                    return singleton ?? (singleton = container.BuildInstance(implementation));
                }
            });
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration(service, key, handler));
            }
        }

        public T GetInstance<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }

        /// <summary>
        /// Resolves the service: the first registration for the type (and key) wins; an
        /// unregistered service gives null.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            var registration = Find(service, key).FirstOrDefault();
            return registration?.Handler(this);
        }

        /// <summary>
        /// Resolves every registration for the service type, in the order they were made.
        /// </summary>
        public IEnumerable<object> GetAllInstances(Type service)
        {
            return Find(service, null).Select(r => r.Handler(this)).ToList();
        }

        /// <summary>
        /// Sets each public writable property whose type is a registered service.
        /// </summary>
        public void BuildUp(object instance)
        {
            var properties = instance.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.PropertyType.IsInterface);
            foreach (var property in properties)
            {
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                {
                    property.SetValue(instance, value);
                }
            }
        }

        /// <summary>
        /// Builds the type through its constructor with the most parameters, resolving each
        /// parameter from this container.
        /// </summary>
        protected object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException($"{type.FullName} has no public constructor to build it with.");
            }

            var args = constructor.GetParameters()
                .Select(p => GetInstance(p.ParameterType, null) ?? DefaultFor(p))
                .ToArray();
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static object DefaultFor(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private List<Registration> Find(Type service, string key)
        {
            if (service == null && key == null)
            {
                return new List<Registration>();
            }
            lock (_registrations)
            {
                return _registrations
                    .Where(r => (service == null || r.Service == service) && (key == null || r.Key == key))
                    .ToList();
            }
        }

        private class Registration
        {
            public Registration(Type service, string key, Func<SimpleContainer, object> handler)
            {
                Service = service;
                Key = key;
                Handler = handler;
            }

            public Type Service { get; }

            public string Key { get; }

            public Func<SimpleContainer, object> Handler { get; }
        }
    }
}
