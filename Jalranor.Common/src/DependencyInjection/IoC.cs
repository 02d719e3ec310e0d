/*
 * Holds one process-wide resolver and exposes it through static Get and GetAll. Initialize must
 * run before any lookup, because until then the field is null. When auto-loading, it scans the
 * assemblies already loaded into the current AppDomain, apart from one excluded by name. It
 * creates each class there that implements IDependencyLocatorModule through LoadModule, and that
 * class registers its bindings on the same resolver. Assemblies loaded after the call are not
 * scanned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Jalranor.Common.DependencyInjection
{
    [ExcludeFromCodeCoverage]
    public static class IoC
    {
        private static IDependencyResolver container;

        public static T Get<T>() => container.Get<T>();

        public static IEnumerable<T> GetAll<T>() => container.GetAll<T>();

        public static void Initialize(IDependencyResolver c, bool autoLoadModules = true)
        {
            container = c;

            if (autoLoadModules)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Any assembly whose full name contains this text is left out of the scan.
                    if (!asm.FullName.Contains("IBM.Data.DB2.iSeries"))
                    {
                        try
                        {
                            asm.GetTypes().Where(t => t.IsClass && typeof(IDependencyLocatorModule).IsAssignableFrom(t))
                               .ToList()
                               .ForEach(t => LoadModule(t, container));
                        }
                        catch (ReflectionTypeLoadException exception)
                        {
                            // Assemblies, depending on their external dependencies
                            // can cause exception in Assembly.GetTypes() above.
                            // (e.g. Microsoft.Owin)
                            // These are not assemblies that are being loaded
                            // in our modules so we can discard them.
                            exception.Types.Where(t => t != null).Where(t => t.IsClass &&
                                typeof(IDependencyLocatorModule).IsAssignableFrom(t))
                               .ToList()
                               .ForEach(t => LoadModule(t, container));
                        }
                    }
                }
            }
        }

        public enum Scope
        {
            Transient,
            Request,
            Singleton,
        }

        /// <summary>
        /// Only types with a public parameterless constructor are created. Other types, and
        /// instances that don't implement the interface, are skipped without error. Callers can
        /// also use this method to load one module directly.
        /// </summary>
        public static void LoadModule(Type type, IDependencyResolver resolver)
        {
            var constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
            {
                var module = constructor.Invoke(new object[] { }) as IDependencyLocatorModule;
                module?.RegisterDependencies(resolver);
            }
        }
    }
}
