using DALTETEC.GARSALIX.SharePoint.Client;
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Events
{
    /// <summary>
    /// Represents the NavigationChanged event argument.
    /// </summary>
    public class NavigationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationChangedEventArgs" /> class.
        /// </summary>
        public NavigationChangedEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationChangedEventArgs" /> class.
        /// </summary>
        public NavigationChangedEventArgs(ISPNavigationElement spNavigation)
        {
            // spNavigation may be null, and the parameterless constructor also leaves it null. The
            // private setter means it cannot change after construction.
            SPNavigation = spNavigation;
        }

        /// <summary>
        /// Gets the SP content.
        /// </summary>
        /// <value>
        /// The SP content.
        /// </value>
        public ISPNavigationElement SPNavigation
        {
            get;
            private set;
        }
    }
}
