/*
 * Registers this extension's services with the composition container. The custom field provider
 * and the cell template provider are registered under their interfaces with the Shared policy, and
 * VizitViewerDialog is registered with NonShared. OnCompositionComplete does nothing.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions
{
  public sealed class CompositionProvider : ICompositionProvider
  {
    #region ICompositionProvider Members

    public void ComposeParts(ICompositionContainer compositionContainer)
    {
      compositionContainer.RegisterType(typeof(ICustomFieldProvider), typeof(CustomFieldsProvider), CreationPolicy.Shared);
      compositionContainer.RegisterType(typeof(ICustomFieldTemplateProvider), typeof(CustomFieldTemplateProvider), CreationPolicy.Shared);
      // Registered by its concrete type alone, with no service interface.
      compositionContainer.RegisterType(typeof(VizitViewerDialog), CreationPolicy.NonShared);
    }

    public void OnCompositionComplete(ICompositionContainer compositionContainer)
    {
    }

    #endregion
  }
}
