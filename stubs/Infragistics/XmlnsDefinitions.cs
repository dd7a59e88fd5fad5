// Stand-in for the Infragistics WPF assemblies' XAML namespace mappings: the two Infragistics
// xmlns URIs the module's XAML uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]
