using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Content control whose content is set to a view contract (the <see cref="Type"/> of a view): the view is
    /// resolved through the <see cref="ServiceLocator"/> and shown. Views that are <see cref="ICompositeContentLifetime"/>
    /// with <c>KeepAlive</c> are kept and shown again for the same contract.
    /// </summary>
    public class CompositeContentContainer : ContentControl
    {
        private readonly Dictionary<Type, object> keptViews = new Dictionary<Type, object>();

        /// <summary>
        /// Replaces a view contract set as content by the view it resolves to.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            Type viewContract = newContent as Type;

            if (viewContract != null)
            {
                Content = ResolveView(viewContract);
            }
        }

        private object ResolveView(Type viewContract)
        {
            object view;

            if (keptViews.TryGetValue(viewContract, out view))
            {
                return view;
            }

            try
            {
                view = ServiceLocator.Current.GetInstance(viewContract);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex, Priority.High);
                return null;
            }

            ICompositeContentLifetime lifetime = view as ICompositeContentLifetime;

            if (lifetime != null && lifetime.KeepAlive)
            {
                keptViews[viewContract] = view;
            }

            return view;
        }
    }
}
