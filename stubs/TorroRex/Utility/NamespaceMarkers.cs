// Stand-in for the host's utility namespaces that src names only in using lines: BelneLia.Utility, BelneLia.Utilities, BelneLia.TorroRex.Infrastructure.Utility, BelneLia.TorroRex.Infrastructure.Exceptions, BelneLia.TorroRex.InfrastructureLib.Helpers.
namespace BelneLia.Utility
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.Utilities
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.Infrastructure.Utility
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.Infrastructure.Exceptions
{
    internal class NamespaceMarker
    {
    }
}

namespace BelneLia.TorroRex.InfrastructureLib.Helpers
{
    internal class NamespaceMarker
    {
    }
}
