/*
 * Finds list features by id (see BuiltInListFeatureId) and checks or runs them with a command
 * parameter; CanRunFeature lets a caller test before RunFeature.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListFeatureService
    {
        bool CanRunFeature(string featureId, Object featureCommandParam);
        void RunFeature(string featureId, Object featureCommandParam);
        Features.IListFeature GetFeature(string featureId);
    }
}
