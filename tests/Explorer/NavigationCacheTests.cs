using System;
using System.IO;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Serialization;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services;
using Xunit;
using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    /// <summary>
    /// The explorer's navigation tree (sites, lists and groups) as NavigationCacheService saves it for the next run, through the
    /// Infrastructure's ISerializationService. The explorer's CompositionProvider itself registers WPF views and merges
    /// resource dictionaries into Application.Current, so it cannot run under Mono; the services it registers are
    /// composed here as it composes them.
    /// </summary>
    public class NavigationCacheTests
    {
        private static IConfigurationService StartConfiguration()
        {
            return TestComposition.StartConfiguration(typeof(ConfigurationProvider));
        }

        [Fact]
        public void Saved_navigation_tree_keeps_children_and_expanded_state_of_groups_only()
        {
            var configurationService = StartConfiguration();
            var serializationService = ServiceLocator.Current.GetInstance<ISerializationService>();
            var navigationFile = Path.Combine(configurationService.ConfigurationPath, "DALTETEC.GARSALIX.Navigation.xml");
            // The file is removed first, so what is read back below can only come from this save.
            File.Delete(navigationFile);

            var site = new SPNavigationElement { Id = Guid.NewGuid(), DisplayName = "Projects", Url = "https://sp.example.com/sites/projects", Type = SPNavigationElementType.Web };
            var group = new SPNavigationElement
            {
                Id = Guid.NewGuid(),
                DisplayName = "Customers",
                Type = SPNavigationElementType.GROUP,
                ClientType = SPNavigationElement.ClientTypes.NavigationGroup,
                IsExpanded = bool.TrueString,
                Children = new SPNavigationElementCollection { site }
            };
            // A library with a folder child and IsExpanded set; the save must drop both, since
            // only groups keep them.
            var list = new SPNavigationElement
            {
                Id = Guid.NewGuid(),
                DisplayName = "Documents",
                Url = "https://sp.example.com/sites/projects/Shared Documents",
                Type = SPNavigationElementType.Library,
                IsExpanded = bool.TrueString,
                Children = new SPNavigationElementCollection { new SPNavigationElement { DisplayName = "Folder", Type = SPNavigationElementType.Folder } }
            };

            // Built directly rather than resolved, so this cache holds only the two elements added
            // below.
            var cache = new NavigationCacheService(configurationService, serializationService, null);
            cache.SPNavigationElements.Add(group);
            cache.SPNavigationElements.Add(list);
            cache.SaveCommand.Execute(null);

            // Read back as the next run's LoadNavigationFromCacheCommand reads it (that method also names Application.Current,
            // for the favorites of older versions, so Mono cannot compile it).
            var saved = serializationService.DeserializeFromFile<SPNavigationElementCollection>(navigationFile).ToList();

            // Root elements come back in the order they were added.
            Assert.Equal(new[] { "Customers", "Documents" }, saved.Select(e => e.DisplayName).ToArray());
            var readGroup = saved[0];
            Assert.Equal(bool.TrueString, readGroup.IsExpanded);
            // Single fails if the group's child was lost or duplicated in the file.
            var readSite = readGroup.Children.Cast<SPNavigationElement>().Single();
            Assert.Equal(site.DisplayName, readSite.DisplayName);
            Assert.Equal(site.Url, readSite.Url);
            var readList = saved[1];
            Assert.Equal(SPNavigationElementType.Library, readList.Type);
            // A library's folders are not written; reading back gives no children, either as null
            // or as an empty collection.
            Assert.True(readList.Children == null || readList.Children.Count == 0);
            // The expanded flag is kept only for groups, so the library's comes back unset.
            Assert.Null(readList.IsExpanded);
        }
    }
}
