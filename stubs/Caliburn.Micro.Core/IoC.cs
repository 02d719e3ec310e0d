// Stands in for Caliburn.Micro 3's IoC (package not served here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// The service locator the code reaches its services through. The bootstrapper (or a test)
    /// points the two hooks at its container.
    /// </summary>
    public static class IoC
    {
        /// <summary>
        /// Returns the instance for a service type and key.
        /// </summary>
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        /// <summary>
        /// Returns every instance registered for a service type.
        /// </summary>
        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return GetAllInstances(typeof(T)).Cast<T>();
        }
    }
}
