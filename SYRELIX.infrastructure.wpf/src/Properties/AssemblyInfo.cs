using System.Windows;

// The default styles of this assembly's custom controls (DetailsContainer) are in
// Themes/Generic.xaml; there are no theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
