/*
 * Manages the WPF application's theme by merging XAML resource dictionaries into
 * Application.Current.Resources and swapping the theme dictionary in place. Run must be called
 * first. It merges colours, the default Fabric theme, brushes and generic styles, in that order,
 * and then switches to the theme named in configuration if that name matches a known theme.
 * LoadTheme uses the recursive FindeResourceDictionary to locate the current theme and brushes
 * dictionaries. It puts the new theme in the old theme's slot, reloads the brushes in their slot
 * and records the new CurrentTheme. CurrentTheme is the shared state that tells each swap which
 * dictionary to take out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.Infrastructure.Themes.Services
{
  public sealed class ThemeService : IThemeService
  {
    /// <summary>
    /// Initialize builds dictionaries from these locations, and LoadTheme finds the Brushes
    /// dictionary again from BrushesLocation, so the Uri built here must equal the Source set when
    /// it was merged.
    /// </summary>
    private const string BrushesLocation = @"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Styles/Brushes.xaml";
    private const string GenericLocation = @"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Generic.xaml";

    public ThemeService(IConfigurationService configurationService)
    {
      // Only the provider's Theme value is read, in Run, to pick the startup theme.
      ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
    }

    public ConfigurationProvider ConfigurationProvider { get; private set; } 
    /// <summary>
    /// Names the theme dictionary that is currently merged. LoadTheme looks it up by Location, so
    /// if this is set directly to a theme that is not merged, LoadTheme cannot find the slot to
    /// replace.
    /// </summary>
    public Theme CurrentTheme { get; set; }
    /// <summary>
    /// Null until Run has called ResolveThemes.
    /// </summary>
    public List<Theme> Themes { get; private set; }
    
    public void Run()
    {
      Initialize();

      Themes = ResolveThemes();

      LoadDefaultTheme();
      // Swaps the Fabric dictionary merged by Initialize for a fresh one, through the same path
      // that later theme changes use.
      LoadTheme(CurrentTheme);

      // A null setting keeps Fabric. A name with no matching entry also leaves Fabric in place,
      // since nothing is loaded.
      var themeName = ConfigurationProvider.Theme;
      if (themeName != null)
      {
        // For example, a setting of "data" gives .../Themes/data.xaml, which matches the Data.xaml
        // entry because the comparison ignores case; only the first match is used.
        var uri = string.Format(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/{0}.xaml", themeName);
        foreach (var theme in Themes)
        {
          if (theme.Location.OriginalString.Equals(uri, StringComparison.InvariantCultureIgnoreCase))
          {
            if (ReferenceEquals(theme, CurrentTheme))
            {

            }
            else
            {
              LoadTheme(theme); 
            }
            break;             
          }
        }
      }
    }

    public void LoadTheme(Theme theme)
    {
      ResourceDictionary brushes;
      // Merged dictionaries are found by their Source. If either dictionary is not found, IndexOf
      // returns -1 and Insert throws, so Initialize must have run first.
      FindeResourceDictionary(new Uri(BrushesLocation), Application.Current.Resources, out brushes);

      ResourceDictionary currentTheme;
      var index = Application.Current.Resources.MergedDictionaries.IndexOf(brushes);

      FindeResourceDictionary(CurrentTheme.Location, Application.Current.Resources, out currentTheme);
      var indexT = Application.Current.Resources.MergedDictionaries.IndexOf(currentTheme);

      var theme1 = new ResourceDictionary { Source = theme.Location };

      // Inserting before removing keeps the slot. With only the four dictionaries from Initialize
      // merged (Colors 0, theme 1, Brushes 2, Generic 3), the new theme goes in at 1 and pushes
      // Brushes to 3, and removing the old theme moves Brushes back to 2, so index is still right
      // for the next step.
      Application.Current.Resources.MergedDictionaries.Insert(indexT, theme1);
      Application.Current.Resources.MergedDictionaries.Remove(currentTheme);

      // A fresh Brushes.xaml is loaded after the new theme is merged, so any resources it resolves
      // while loading see the new theme. It goes back into its old slot by the same
      // insert-then-remove step.
      var brushes1 = new ResourceDictionary { Source = new Uri(BrushesLocation) };
      Application.Current.Resources.MergedDictionaries.Insert(index, brushes1);
      Application.Current.Resources.MergedDictionaries.Remove(brushes); 

      // Must be updated last, since the next LoadTheme call finds the dictionary to remove through
      // this value.
      CurrentTheme = theme;       
    }

    private void Initialize()
    {
      // These are appended after whatever the application has already merged, in the order Colors,
      // theme, Brushes, Generic. For the same key, a later merged dictionary takes precedence over
      // an earlier one.
      var colors = new ResourceDictionary { Source = new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Styles/Colors.xaml") };
      Application.Current.Resources.MergedDictionaries.Add(colors);

      // Sets CurrentTheme before the theme dictionary is created, because its Location is used
      // both here and later by LoadTheme to find this dictionary.
      CurrentTheme = LoadDefaultTheme();

      var fabric = new ResourceDictionary { Source = CurrentTheme.Location };
      Application.Current.Resources.MergedDictionaries.Add(fabric);

      var brushes = new ResourceDictionary { Source = new Uri(BrushesLocation) };
      Application.Current.Resources.MergedDictionaries.Add(brushes);

      var generic = new ResourceDictionary { Source = new Uri(GenericLocation) };
      Application.Current.Resources.MergedDictionaries.Add(generic);
    }

    /// <summary>
    /// Fabric is the startup theme and the one kept when configuration names none or an unknown
    /// one.
    /// </summary>
    private Theme LoadDefaultTheme()
    {
      var theme = new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Fabric.xaml"));
      return theme;
    }

    /// <summary>
    /// Builds a new list on each call, with Fabric first. Each Location follows the
    /// Themes/{name}.xaml pattern that Run formats, which is how a configured name finds its entry.
    /// </summary>
    private List<Theme> ResolveThemes()
    {
      return new List<Theme>
      {            
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Fabric.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Data.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/SuperSparkle.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Bricks.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Whale.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Beach.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Mountain.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Pixel.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Jelly.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Chevron.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Spectrum.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Robot.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Angular.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Blueprint.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Circuit.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Crayon.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Far.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Diamonds.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Comic.xaml")),

         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Primary.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Cubes.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/PolkaDot.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/TeaGarden.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Whimsical.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/SimpleFacets.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Balloons.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Strawberry.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Winterland.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/OneWorld.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Modern.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/FingerPaint.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Cats.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Cubism.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/HighContrast.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Lite.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Minimal.xaml")),

         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/LightBlue.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/LightGreen.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Pink.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Teal.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Raspberry.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Orange.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Pomegranate.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Blueberry.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Grape.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/DarkOrange.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Watermelon.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/MediumDarkBlue.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Cordovan.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/DarkCordovan.xaml")),
         new Theme(new Uri(@"pack://application:,,,/DALTETEC.GARSALIX.Infrastructure;component/Themes/Black.xaml")),               
      };
    }

    /// <summary>
    /// Searches nested merged dictionaries depth-first for one whose Source equals uri. The out
    /// value starts null and stays null when nothing matches. Uri's == compares values rather than
    /// references, so a freshly built Uri finds the dictionary created from the same string.
    /// </summary>
    private void FindeResourceDictionary(Uri uri, ResourceDictionary sourceDictionary, out ResourceDictionary resourceDictionary)
    {
      resourceDictionary = null;
      if (sourceDictionary.MergedDictionaries.Count > 0)
      {
        foreach (var dictionary in sourceDictionary.MergedDictionaries)
        {
          // A match among the direct children ends the search before that child's own nested
          // dictionaries are visited.
          if (dictionary.Source == uri)
          {
            resourceDictionary = dictionary;
            break;
          }
          FindeResourceDictionary(uri, dictionary, out resourceDictionary);
        }
      }
    }
  }
}
