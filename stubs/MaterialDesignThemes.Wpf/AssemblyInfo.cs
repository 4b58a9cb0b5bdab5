// Stand-in for the assembly attributes of MaterialDesignThemes.Wpf (the package is not served here): the default styles live in
// Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
