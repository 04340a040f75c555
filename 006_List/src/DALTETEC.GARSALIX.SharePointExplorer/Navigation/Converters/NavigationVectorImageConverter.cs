/*
 * A WPF multi-value converter that picks an application resource, by key, to use as the icon for a
 * navigation entry. Convert expects the item view model as the first value and a Boolean as the
 * second. It then branches on the navigation element's type to a helper that returns a resource
 * key string. That key is looked up in the Application.Current resources. Any exception while
 * choosing or looking up the key is logged and produces null rather than reaching the binding.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Converters
{
  public class NavigationVectorImageConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // The key stays null for Root, Separator and unlisted types, when the element is missing,
      // and when the first value is not a view model. Each of these gives a null resource.
      string resourceKey = null;
      try
      {
        var navigationItemViewModel = values[0] as NavigationItemViewModelBase;
        if (navigationItemViewModel != null)
        {
          // If values[1] is not a Boolean, the cast throws, the exception is caught below, and the
          // result is null.
          var isMouseOver = (Boolean)values[1];

          if (navigationItemViewModel.SPNavigationElement != null)
          {
            switch (navigationItemViewModel.SPNavigationElement.Type)
            {
              case SPNavigationElementType.GROUP:
                resourceKey = GetResourceKeyForNavigationGroup(navigationItemViewModel);
                break;

              case SPNavigationElementType.Folder:
                resourceKey = GetResourceKeyForFolderNavigation(navigationItemViewModel);
                break;
                              
              case SPNavigationElementType.Link:
                resourceKey = GetResourceKeyeForLinkNavigation(navigationItemViewModel);
                break;
                            
              case SPNavigationElementType.List:
                resourceKey = GetResourceKeyForListNavigation(navigationItemViewModel);
                break;
              
              case SPNavigationElementType.Root:
                resourceKey = null;
                break;
              
              // Follows and AllItems share the link helper, which then chooses the icon by
              // ClientType.
              case SPNavigationElementType.Follows:
              case SPNavigationElementType.AllItems:
                resourceKey = GetResourceKeyeForLinkNavigation(navigationItemViewModel);
                break;
              
              case SPNavigationElementType.Separator:
                resourceKey = null;
                break;
              
              case SPNavigationElementType.Web:
                resourceKey = GetResourceKeyForWebNavigation(navigationItemViewModel);
                break;
                              
              default:
                resourceKey = null;
                break;
              
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged at high priority instead of being thrown, so a bad value falls through
        // to a null key.
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
      }
      return this.GetResourceForResourceKey(resourceKey);
    }

    /// <summary>
    /// Always throws, so any binding that uses this converter cannot write values back.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion IMultiValueConverter Members


    #region Helper methods
    /// <summary>
    /// Blank or whitespace keys skip the lookup and return null. FindResource throws when a key is
    /// not found; that exception is caught and logged, and null is returned.
    /// </summary>
    private object GetResourceForResourceKey(string resourceKey)
    {
      object resource = null;
      try
      {
        if (!String.IsNullOrWhiteSpace(resourceKey))
        {
          resource = Application.Current.FindResource(resourceKey);
        }
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
      }
      return resource;
    }

    /// <summary>
    /// Every group entry gets the same key, whatever view model is passed in.
    /// </summary>
    private string GetResourceKeyForNavigationGroup(NavigationItemViewModelBase navigationGroup)
    {
      return "icon_navigation_favorite_list";
    }

    /// <summary>
    /// Compares BaseTemplate, ignoring case, against three template names. Two of them map to the
    /// same icon and the third maps to a group icon. A null or unmatched template falls back to the
    /// generic sharepoint icon, so this method never returns null.
    /// </summary>
    private string GetResourceKeyForWebNavigation(NavigationItemViewModelBase navigationItem)
    {
      string resourceKey = null;

      const string Groups = "GROUP";
      const string SPSPERS = "SPSPERS";
      const string SPSMSITEHOST = "SPSMSITEHOST";

      var baseTemplate = navigationItem.SPNavigationElement.BaseTemplate;

      if (baseTemplate != null)
      {
        if (baseTemplate.Equals(SPSPERS, StringComparison.OrdinalIgnoreCase))
        {
          resourceKey = "icon_navigation_onedrive";
        }
        else if (baseTemplate.Equals(SPSMSITEHOST, StringComparison.OrdinalIgnoreCase))
        {
          resourceKey = "icon_navigation_onedrive";
        }
        else if (baseTemplate.Equals(Groups, StringComparison.OrdinalIgnoreCase))
        {
          resourceKey = "icon_navigation_group";
        }
      }
      if (String.IsNullOrWhiteSpace(resourceKey))
      {
        resourceKey = "icon_navigation_sharepoint";
      }
      return resourceKey;
    }

    /// <summary>
    /// Checks ClientType in order: Followed first, then RecentDocuments, and otherwise returns the
    /// plain link icon.
    /// </summary>
    private string GetResourceKeyeForLinkNavigation(NavigationItemViewModelBase navigationItem)
    {
      if (navigationItem.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.Followed)
      {
        return "icon_navigation_link_followed";
      }
      else if (navigationItem.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments)
      {
        return "sharepoint_explorer_navigation_recents_view_icon_16";
      }
      else
      {
        return "icon_navigation_link";
      }
    }

    /// <summary>
    /// Mail libraries are recognized by ClientType before any template parsing is done.
    /// </summary>
    private string GetResourceKeyForListNavigation(NavigationItemViewModelBase navigationItem)
    {
      if (navigationItem.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.MailLibrary)
      {
        return "icon_navigation_mail_library";
      }


      string resourceKey = null;

      SPListType listType;

      // BaseTemplate is parsed as an SPListType name, and numeric strings are accepted too. The
      // return value is ignored. If parsing fails, listType is set to the enum's default value and
      // still goes through the switch below.
      Enum.TryParse<SPListType>(navigationItem.SPNavigationElement.BaseTemplate, out listType);

      switch (listType)
      {
        case SPListType.GenericList:
          resourceKey = "icon_navigation_custom_list";
          break;

        case SPListType.DocumentLibrary:
          resourceKey = "icon_navigation_document_library";
          break;

        case SPListType.Survey:
          resourceKey = "icon_navigation_survey";
          break;

        case SPListType.Links:
          resourceKey = "icon_navigation_links";
          break;

        case SPListType.Announcements:
          resourceKey = "icon_navigation_announcements";
          break;

        case SPListType.Contacts:
          resourceKey = "icon_navigation_contacts";
          break;

        case SPListType.Events:
          resourceKey = "icon_navigation_calendar";
          break;

        case SPListType.Tasks:
          resourceKey = "icon_navigation_tasks";
          break;

        case SPListType.DiscussionBoard:
          resourceKey = "icon_navigation_discussion_board";
          break;

        case SPListType.PictureLibrary:
          resourceKey = "icon_navigation_picture_library";
          break;

        case SPListType.XMLForm:
          resourceKey = "icon_navigation_form_library";
          break;

        case SPListType.WebPageLibrary:
          resourceKey = "icon_navigation_page_library";
          break;

        case SPListType.DataConnectionLibrary:
          resourceKey = "icon_navigation_data_connection_library";
          break;

        case SPListType.GanttTasks:
          resourceKey = "icon_navigation_gantt_tasks";
          break;

        // Several list types deliberately share icons. This one reuses the tasks icon, and the
        // page, document and custom list icons are each reused elsewhere in the switch.
        case SPListType.TasksWithTimelineAndHierarchy:
          resourceKey = "icon_navigation_tasks";
          break;

        case SPListType.Agenda:
          resourceKey = "icon_navigation_agenda";
          break;

        case SPListType.HomePageLibrary:
          resourceKey = "icon_navigation_page_library";
          break;

        case SPListType.Comments:
          resourceKey = "icon_navigation_comments";
          break;

        case SPListType.ReportLibrary:
          resourceKey = "icon_navigation_report_library";
          break;

        case SPListType.Microfeed:
          resourceKey = "icon_navigation_custom_list";
          break;

        case SPListType.MyDocumentLibrary:
          resourceKey = "icon_navigation_document_library";
          break;

        case SPListType.PageLibrary:
          resourceKey = "icon_navigation_page_library";
          break;

        case SPListType.IssueTracking:
          resourceKey = "icon_navigation_issue_tracking";
          break;

        default:
          break;
      }
      // This fallback runs when the template gave no key. BaseType is parsed as an SPListBaseType,
      // and any parsed value not listed gets the custom list icon. If BaseType is blank or does
      // not parse, the key stays null and resolves to a null resource.
      if (String.IsNullOrWhiteSpace(resourceKey))
      {
        string baseType = navigationItem.SPNavigationElement.BaseType;
        if (!String.IsNullOrWhiteSpace(baseType))
        {
          SPListBaseType listBaseType;
          if (Enum.TryParse(baseType, out listBaseType))
          {
            switch (listBaseType)
            {
              case SPListBaseType.DiscussionBoard:
                resourceKey = "icon_navigation_discussion_board";
                break;

              case SPListBaseType.DocumentLibrary:
                resourceKey = "icon_navigation_document_library";
                break;

              case SPListBaseType.GenericList:
                resourceKey = "icon_navigation_custom_list";
                break;

              case SPListBaseType.Issue:
                resourceKey = "icon_navigation_issue_tracking";
                break;

              case SPListBaseType.Survey:
                resourceKey = "icon_navigation_survey";
                break;

              default:
                resourceKey = "icon_navigation_custom_list";
                break;
            }
          }
        }
      }
      return resourceKey;
    }

    private string GetResourceKeyForFolderNavigation(NavigationItemViewModelBase navigationItem)
    {
      // Expanded folders get the open-folder icon and collapsed folders get the closed icon, so
      // the result depends on the view model's current IsExpanded state.
      if (navigationItem.IsExpanded)
      {
        return "icon_navigation_folder_open";
      }
      else
      {
        return "icon_navigation_folder";
      }
    }
    #endregion
  }
}
