/*
 * Prism module, loaded after the settings module, that hands the Unity container to
 * SettingViewModel and places a settings view in the settings region.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using System;
using Lanteno.Utils.Interfaces.Settings;

namespace Lanteno.Utils.Settings.UI
{
    [ModuleAttribute(ModuleName = "SettingsUIModule")]
    [ModuleDependency("SettingsModule")]
    public class SettingAppModule : IModule
    {
        // Constants
        private const String m_SettingAppName = "Lanteno.Utils.Settings.UI";

        private readonly IUnityContainer m_Container;
        private readonly IRegionManager regionManager;
        public SettingAppModule(IRegionManager regionManager, IUnityContainer container)
        {
            m_Container = container;
            // Kept statically because SettingViewModel resolves its service from this field in its
            // constructor, so this module must be built before any such view model.
            SettingViewModel._container = container;

            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            // If no region of that name exists, no view is added and nothing is reported.
            if (this.regionManager.Regions.ContainsRegionWithName("SettingsRegion"))
            {
                this.regionManager.Regions["SettingsRegion"].Add(new SettingsView(), m_SettingAppName);
            }
        }
    }
}
