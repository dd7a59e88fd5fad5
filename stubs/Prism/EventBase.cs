// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Base of every event the aggregator hands out.
    /// </summary>
    public abstract class EventBase
    {
    }
}
