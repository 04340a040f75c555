/*
 * Declares how registered services are looked up by type, optionally by key, one at a time or all
 * matches, in Type and generic forms; extending IServiceProvider lets it stand wherever one is
 * expected.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Resolves the registered services.
    /// </summary>
    public interface IServiceLocator : IServiceProvider
    {
        object GetInstance(Type serviceType);

        object GetInstance(Type serviceType, string key);

        IEnumerable<object> GetAllInstances(Type serviceType);

        TService GetInstance<TService>();

        TService GetInstance<TService>(string key);

        IEnumerable<TService> GetAllInstances<TService>();
    }
}
