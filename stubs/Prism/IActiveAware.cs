// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
using System;

namespace Microsoft.Practices.Composite
{
    /// <summary>
    /// Prism's active-awareness contract. The module only imports this namespace
    /// (AFAMMCResidualPlotViewModel.cs), so the namespace needs a type to exist.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
