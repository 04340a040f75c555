using System.Windows;

// Lets WPF find the default styles of the assembly's look-less controls (Themes/Generic.xaml) by itself, also for
// classes derived from them and for windows shown before ThemeService merges Generic.xaml into the application resources.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
