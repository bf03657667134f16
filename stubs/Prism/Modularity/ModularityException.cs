// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A module cannot be loaded as the catalog describes it.
    /// </summary>
    public class ModularityException : Exception
    {
        public ModularityException(string moduleName, string message)
            : base(message)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }

    /// <summary>
    /// Modules of the catalog depend on each other in a circle, so none of them can go first.
    /// </summary>
    public class CyclicDependencyFoundException : ModularityException
    {
        public CyclicDependencyFoundException(string moduleName, string message)
            : base(moduleName, message)
        {
        }
    }
}
