// Stand-in for the host's localization namespace that src names only in a using line: PELRENOR.BelneLia.TorroRex.Localization.
namespace PELRENOR.BelneLia.TorroRex.Localization
{
    internal class NamespaceMarker
    {
    }
}
