// Stands in for Caliburn.Micro 3's XAML namespace (package not served here): views declare
// xmlns:cal="http://www.caliburnproject.org".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]
