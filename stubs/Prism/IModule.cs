// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>
    /// A module the host loads and initializes.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }
}
