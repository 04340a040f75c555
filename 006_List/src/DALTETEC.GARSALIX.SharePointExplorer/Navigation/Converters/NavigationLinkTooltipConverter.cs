using System;
using System.Windows.Data;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Converters
{
    /// <summary>
    /// WPF value converter that picks a tooltip text resource for a navigation tree item according
    /// to its element type. It returns null for anything it cannot map. Conversion back is not
    /// supported.
    /// </summary>
    public class NavigationLinkTooltipConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            try
            {
                NavigationItemViewModel item = value as NavigationItemViewModel;

                if (item != null)
                {
                    // Items that are not NavigationItemViewModel instances, or that have no
                    // navigation element, skip the switch and get null.
                    ISPNavigationElement navigationElement = item.SPNavigationElement;
                    if (navigationElement != null)
                    {
                        switch (navigationElement.Type)
                        {
                            case SPNavigationElementType.Link:
                            case SPNavigationElementType.AllItems:
                            case SPNavigationElementType.PictureLibrary:
                                {
                                    // Within link-like elements, only those whose client type is
                                    // recent documents get the plain open text. Every other one
                                    // gets the open-in-browser text.
                                    if (navigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments)
                                    {
                                        return Application.Current.FindResource("sharepointexplorer_navigation_open");
                                    }
                                    else
                                    {
                                        return Application.Current.FindResource("sharepointexplorer_navigation_open_in_browser"); 
                                    }
                                }

                            // Lists and folders always get the open text, whatever their client
                            // type.
                            case SPNavigationElementType.List:
                            case SPNavigationElementType.Folder:
                                {
                                    return Application.Current.FindResource("sharepointexplorer_navigation_open");
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // FindResource throws when a key is missing from the application resources. The
                // failure is logged at debug level and the item gets no tooltip.
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Low);
            }

            // Reached for element types that have no case in the switch, and after any exception.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
