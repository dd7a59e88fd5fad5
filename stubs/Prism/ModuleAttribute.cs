// Stand-in for Prism 2 (Microsoft.Practices.Composite): own code written from the module's calls.
using System;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>
    /// Names a module class for the host's module catalog.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}
