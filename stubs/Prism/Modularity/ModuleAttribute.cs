// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Names a module class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    /// <summary>
    /// Names a module that must be initialised before the one that carries this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
