// Stand-in for Infragistics namespaces the module's files import (`using`) without using any type
// from them. C# only accepts a using of a namespace that holds a type, so each gets one internal,
// empty marker class.
namespace Infragistics.Windows.Ribbon.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace Infragistics.Windows.Editors.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace Infragistics.Windows.Controls
{
    internal static class NamespaceMarker
    {
    }
}

namespace Infragistics.Windows.Helpers
{
    internal static class NamespaceMarker
    {
    }
}
