using System;
using System.Linq;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The program's services, built the way 001's AppBootstrapper (Configure, RegisterServices,
    /// GetInstance, GetAllInstances) builds them: one container, the event aggregator as a
    /// singleton, a unit of work per request, and every concrete type of an assembly named ...Services
    /// as a singleton against each of that assembly's interfaces it implements. IoC points at it.
    /// </summary>
    public static class AppServices
    {
        /// <summary>
        /// A new container with the program's registrations; IoC now resolves from it.
        /// </summary>
        public static SimpleContainer Create()
        {
            // The bootstrapper scans the loaded assemblies; the services assembly is loaded here first.
            _ = typeof(ServiceBase).Assembly;

            var container = new SimpleContainer();
            container.Singleton<IEventAggregator, EventAggregator>();
            container.PerRequest<ISecretarySystemUnitOfWork, SecretarySystemUnitOfWork>();

            var registeredServices = AppDomain.CurrentDomain.GetAssemblies()
                .Where(m => m.GetName().Name.EndsWith("Services"));
            foreach (var m in registeredServices)
            {
                var implementingTypes = m.GetTypes()
                    .Where(t => !t.IsInterface && !t.IsAbstract);
                foreach (var service in implementingTypes)
                {
                    var types = m.GetTypes().Where(t => t.IsAssignableFrom(service) && t.IsInterface);
                    foreach (var t in types)
                    {
                        container.RegisterSingleton(t, null, service);
                    }
                }
            }

            IoC.GetInstance = (service, key) => container.GetInstance(service, key)
                ?? throw new InvalidOperationException("Could not locate any instances.");
            IoC.GetAllInstances = container.GetAllInstances;
            return container;
        }
    }
}
