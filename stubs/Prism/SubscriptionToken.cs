// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Identifies one subscription; returned by Subscribe.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }
}
