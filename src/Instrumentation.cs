namespace BelneLia.TorroRex.PlotScreen.Instrumentation
{
    // The module's instrumentation namespace; VALVARIABubblePlotViewModel.cs imports it and uses
    // no type of it yet.
}
