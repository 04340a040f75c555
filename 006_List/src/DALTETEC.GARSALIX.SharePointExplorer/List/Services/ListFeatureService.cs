using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Services
{
    /// <summary>
    /// Dispatches a list feature by its id (see <see cref="BuiltInListFeatureId"/>) to the registered
    /// <see cref="IListFeature"/> with that id.
    /// </summary>
    internal sealed class ListFeatureService : IListFeatureService
    {
        private IList<IListFeature> features;

        /// <summary>
        /// Gets the registered features; resolved on first use, once every part has been composed.
        /// </summary>
        private IList<IListFeature> Features
        {
            get
            {
                if (this.features == null)
                {
                    this.features = ServiceLocator.Current.GetAllInstances<IListFeature>().ToList();
                }

                return this.features;
            }
        }

        /// <summary>
        /// Checks whether the feature with the given id exists and can run with the given parameter.
        /// </summary>
        public bool CanRunFeature(string featureId, Object featureCommandParam)
        {
            IListFeature feature = this.GetFeature(featureId);

            return feature != null && feature.Command != null && feature.Command.CanExecute(featureCommandParam);
        }

        /// <summary>
        /// Runs the feature with the given id; does nothing when no such feature is registered.
        /// </summary>
        public void RunFeature(string featureId, Object featureCommandParam)
        {
            IListFeature feature = this.GetFeature(featureId);

            if (feature != null && feature.Command != null)
            {
                feature.Command.Execute(featureCommandParam);
            }
        }

        /// <summary>
        /// Gets the registered feature with the given id, or null.
        /// </summary>
        public IListFeature GetFeature(string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                return null;
            }

            return this.Features.FirstOrDefault(feature => string.Equals(feature.Id, featureId, StringComparison.Ordinal));
        }
    }
}
