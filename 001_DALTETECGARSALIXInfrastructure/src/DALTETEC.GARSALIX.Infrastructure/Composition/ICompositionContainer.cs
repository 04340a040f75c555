/*
 * Declares a container that a set of composition providers fill. It registers types or ready
 * instances, optionally maps one type to another and picks a creation policy, and resolves them
 * through the inherited service locator members.
 */
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// The IoC container that the composition providers fill.
    /// </summary>
    public interface ICompositionContainer : IServiceLocator
    {
        void SetCompositionProviders(ICompositionProvider[] providers);

        bool IsRegistered<T>();

        bool IsInitialized<T>();

        void RegisterType(Type type);

        void RegisterType(Type type, CreationPolicy creationPolicy);

        void RegisterType(Type fromType, Type toType);

        void RegisterType(Type fromType, Type toType, CreationPolicy creationPolicy);

        void RegisterInstance(Type type, object instance);

        void RegisterInstance(Type fromType, Type toType, object instance);

        void UnregisterAllTypes();

        void UnregisterType(Type type);
    }
}
