// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (Prism is not served by any registry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// The modules a program is made of.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// After <see cref="Initialize"/>, every module comes after the modules it depends on.
        /// </summary>
        IEnumerable<ModuleInfo> Modules { get; }

        void AddModule(ModuleInfo moduleInfo);

        /// <summary>
        /// Checks the dependencies and puts the modules in the order they must be initialised in.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Catalog filled in code; a module class added by type is named by its <see cref="ModuleAttribute"/>
    /// (or its class name) and depends on the modules its <see cref="ModuleDependencyAttribute"/>s name.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return modules; }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            modules.Add(moduleInfo);
        }

        public ModuleCatalog AddModule(Type moduleType)
        {
            ModuleAttribute moduleAttribute = (ModuleAttribute)Attribute.GetCustomAttribute(moduleType, typeof(ModuleAttribute));
            string name = moduleAttribute != null && !String.IsNullOrEmpty(moduleAttribute.ModuleName) ? moduleAttribute.ModuleName : moduleType.Name;
            string[] dependsOn = moduleType.GetCustomAttributes(typeof(ModuleDependencyAttribute), false)
                .Cast<ModuleDependencyAttribute>().Select(d => d.ModuleName).ToArray();

            AddModule(new ModuleInfo(name, moduleType.AssemblyQualifiedName, dependsOn));
            return this;
        }

        /// <summary>
        /// Throws a <see cref="ModularityException"/> when a module depends on a name no module has, and a <see cref="CyclicDependencyFoundException"/> when dependencies
        /// go round in a circle. Otherwise modules keep the order they were added in, except that
        /// each one is moved behind what it depends on.
        /// </summary>
        public void Initialize()
        {
            Dictionary<string, ModuleInfo> byName = new Dictionary<string, ModuleInfo>();
            foreach (ModuleInfo module in modules)
            {
                byName.Add(module.ModuleName, module);
            }

            List<ModuleInfo> ordered = new List<ModuleInfo>();
            HashSet<ModuleInfo> visiting = new HashSet<ModuleInfo>();
            foreach (ModuleInfo module in modules)
            {
                PlaceAfterDependencies(module, byName, visiting, ordered);
            }
            modules = ordered;
        }

        private static void PlaceAfterDependencies(ModuleInfo module, Dictionary<string, ModuleInfo> byName, HashSet<ModuleInfo> visiting, List<ModuleInfo> ordered)
        {
            if (ordered.Contains(module))
            {
                return;
            }
            if (!visiting.Add(module))
            {
                throw new CyclicDependencyFoundException(module.ModuleName, String.Format("Module '{0}' depends on itself through its dependencies.", module.ModuleName));
            }

            foreach (string dependency in module.DependsOn)
            {
                if (!byName.ContainsKey(dependency))
                {
                    throw new ModularityException(module.ModuleName, String.Format("Module '{0}' depends on module '{1}', which is not in the catalog.", module.ModuleName, dependency));
                }
                PlaceAfterDependencies(byName[dependency], byName, visiting, ordered);
            }

            visiting.Remove(module);
            ordered.Add(module);
        }
    }
}
