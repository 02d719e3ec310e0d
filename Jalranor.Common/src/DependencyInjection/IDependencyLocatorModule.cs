namespace Jalranor.Common.DependencyInjection
{
    /// <summary>
    /// The dependency locator module.
    /// </summary>
    public interface IDependencyLocatorModule
    {
        /// <summary>
        /// The register dependencies.
        /// </summary>
        /// <param name="resolver">
        /// The resolver.
        /// </param>
        void RegisterDependencies(IDependencyResolver resolver);
    }

    /// <summary>
    /// The JALRANOR dependency resolver
    /// </summary>
    public interface IDependencyResolver
    {
        /// <summary>
        /// The register dependency.
        /// </summary>
        /// <param name="interfaceType">
        /// The interface type.
        /// </param>
        /// <param name="concreteType">
        /// The concrete type.
        /// </param>
        /// <param name="scope">
        /// The scope.
        /// </param>
        void RegisterDependency(
            System.Type interfaceType,
            System.Type concreteType,
            IoC.Scope scope = IoC.Scope.Transient);

        /// <summary>
        /// The bind.
        /// </summary>
        /// <typeparam name="TInterface">
        /// </typeparam>
        /// <typeparam name="TConcrete">
        /// </typeparam>
        void Bind<TInterface, TConcrete>() where TConcrete : TInterface;

        /// <summary>
        /// The get.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        T Get<T>();

        /// <summary>
        /// The get all.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The <see cref="IEnumerable"/>.
        /// </returns>
        System.Collections.Generic.IEnumerable<T> GetAll<T>();
    }
}
