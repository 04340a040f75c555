using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Registers the module's service and keeps the containers that show its views.
    /// </summary>
    public interface IAppContextProvider
    {
        IntPtr RegisterService(IntPtr ptrServiceName, IntPtr ptrServiceId, IntPtr ptrClientId);

        void RegisterContainer(object container);

        void UnregisterContainer(object container);

        IEnumerable<object> GetContainers();
    }
}
