// Stands in for FontAwesome.WPF's XAML namespace (package not served here): views declare
// xmlns:fa="http://schemas.fontawesome.io/icons/".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]
[assembly: XmlnsPrefix("http://schemas.fontawesome.io/icons/", "fa")]
