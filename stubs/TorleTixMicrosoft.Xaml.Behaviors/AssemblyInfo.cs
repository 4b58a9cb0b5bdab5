// Stand-in for the XAML namespace of Microsoft.Xaml.Behaviors (the package is not served here).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "TorleTixMicrosoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]
