/*
 * Adapts a Ninject kernel to IDependencyResolver, so every registration and lookup goes to the one
 * kernel passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ninject;
using Ninject.Syntax;

namespace Jalranor.Common.DependencyInjection
{
    [ExcludeFromCodeCoverage]
    public class DependencyResolver : IDependencyResolver
    {
        private IKernel Kernel { get; set; }

        public DependencyResolver(IKernel kernel)
        {
            Kernel = kernel;
        }

        /// <summary>
        /// Only Singleton changes the binding's scope; the kernel then hands out one shared
        /// instance.
        /// </summary>
        public void RegisterDependency(Type interfaceType, Type concreteType, IoC.Scope scope = IoC.Scope.Transient)
        {
            var binding = Kernel.Bind(interfaceType).To(concreteType);
            // Request keeps Ninject's default: outside a web request its request scope is transient.
            if (scope == IoC.Scope.Singleton)
            {
                binding.InSingletonScope();
            }
        }

        /// <summary>
        /// No scope call is made, so the binding keeps the kernel's default scope, as Transient
        /// does in RegisterDependency.
        /// </summary>
        public void Bind<TInterface, TConcrete>() where TConcrete : TInterface
        {
            Kernel.Bind<TInterface>().To<TConcrete>();
        }

        public T Get<T>() => Kernel.Get<T>();

        public IEnumerable<T> GetAll<T>() => Kernel.GetAll<T>();
    }
}
