// Stand-in for the assembly attributes of MaterialDesignThemes.Wpf, renamed
// TorleTix.MaterialDesignThemes.Wpf (the package is not served here): the default styles live in
// Themes/Generic.xaml, and XAML may use the package's namespace URI.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "TorleTix.MaterialDesignThemes.Wpf")]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "TorleTix.MaterialDesignThemes.Wpf.Transitions")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]
