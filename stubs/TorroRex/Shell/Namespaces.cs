// Stand-in for host namespaces the module names only in using lines: one marker type each.
namespace BelneLia.Visualisation.CommonShell.Infrastructure.Wpf
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.CommonShell.Principal
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.UI.Views
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.UI.Common
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.UI.Command
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.UI.Infrastructure.Controls
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.Context
{
    internal class NamespaceMarker
    {
    }
}

namespace WPFCore
{
    internal class NamespaceMarker
    {
    }
}

namespace Infrastructure
{
    internal class NamespaceMarker
    {
    }
}
