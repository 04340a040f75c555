/*
 * Declares the add-in's root access point, bundling the Outlook application object and its version
 * with the add-in instance, ribbon and task-pane services, and the explorer collection.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Office;
using Microsoft.Office.Interop.Outlook;

namespace DALTETEC.GARSALIX.Outlook.Core
{
    public interface ISafeApplication
    {
        Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; }

        Version OutlookVersion { get; }

        Addin Addin { get; }

        IRibbonService RibbonService { get; }

        ITaskPaneService TaskPaneService { get; }

        ISafeExplorerCollection Explorers { get; }
    }
}
