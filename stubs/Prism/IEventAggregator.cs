// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Hands out one shared instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
