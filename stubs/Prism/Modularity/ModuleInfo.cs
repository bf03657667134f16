// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// What the catalog knows of one module: its name, its class and the names of the modules it
    /// needs first.
    /// </summary>
    public class ModuleInfo
    {
        public ModuleInfo(string name, string type, params string[] dependsOn)
        {
            ModuleName = name;
            ModuleType = type;
            DependsOn = new Collection<string>(dependsOn);
        }

        public string ModuleName { get; set; }

        /// <summary>
        /// Assembly-qualified name of the module class.
        /// </summary>
        public string ModuleType { get; set; }

        public Collection<string> DependsOn { get; set; }
    }
}
