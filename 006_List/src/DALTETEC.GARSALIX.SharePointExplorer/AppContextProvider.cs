/*
 * Keeps the list of containers that RunCommand walks, and forwards service registration unchanged
 * to the web service provider.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint;

namespace DALTETEC.GARSALIX.SharePointExplorer
{
  internal class AppContextProvider : IAppContextProvider
  {
    private IWebServiceProvider webServiceProvider;
    private List<object> containers = new List<object>();

    internal AppContextProvider(IWebServiceProvider webServiceProvider)
    {
      this.webServiceProvider = webServiceProvider;
    }

    public System.IntPtr RegisterService(System.IntPtr ptrServiceName, System.IntPtr ptrServiceId, System.IntPtr ptrClientId)
    {
      return this.webServiceProvider.RegisterServiceProvider(ptrServiceName, ptrServiceId, ptrClientId);
    }

    public void RegisterContainer(object container)
    {
      this.containers.Add(container);
    }

    public void UnregisterContainer(object container)
    {
      this.containers.Remove(container);
    }

    /// <summary>
    /// Returns the live list rather than a copy. Duplicates are allowed, and UnregisterContainer
    /// removes only the first matching entry.
    /// </summary>
    public IEnumerable<object> GetContainers()
    {
      return this.containers;
    }
  }
}
