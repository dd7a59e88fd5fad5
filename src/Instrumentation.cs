namespace BelneLia.TorroRex.PlotScreen.Instrumentation
{
    /// <summary>
    /// The module's instrumentation namespace; VALVARIABubblePlotViewModel.cs imports it and
    /// uses no type of it yet.
    /// </summary>
    internal class NamespaceMarker
    {
    }
}
