// Stand-in for the host's plot control namespaces that the module names only in using lines: Plot.Wpf, Plot.Wpf.Common, Support.Wpf.
namespace BelneLia.Visualisation.Controls.Plot.Wpf
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.Visualisation.Controls.Plot.Wpf.Common
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.Visualisation.Controls.Support.Wpf
{
    internal class NamespaceMarker
    {
    }
}
