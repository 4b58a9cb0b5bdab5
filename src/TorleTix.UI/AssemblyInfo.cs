using System.Windows;

// The default styles of the library's controls and windows are in Themes/Generic.xaml, which WPF
// finds through this attribute; FindResource(typeof(...)) reaches them as well.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
