/*
 * Registers the tray service with the Unity container when the module loads. If the main window is
 * not on screen at that moment, it puts capture into tray mode and starts all indexing and capture
 * processes.
 */
using System.Windows;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Utils.Interfaces.UI;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Lanteno.Rummage.TrayService
{
    [Module(ModuleName = "RummageTrayService")]
    public class RummageTrayServiceModule : IModule
    {
        #region Public Methods and Operators


        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        #endregion


        #region Constructors and Destructors

        public RummageTrayServiceModule(IUnityContainer container)
        {
            Container = container;
        }

        #endregion
        #region Fields

        internal IUnityContainer Container;

        #endregion


        #region Methods

        protected void RegisterViewsAndServices()
        {
            ITrayService TrayService = new TrayFunctions(Container);
            // ContainerControlledLifetimeManager makes this single TrayFunctions, and the tray
            // icon it builds, the instance that every later resolve of ITrayService returns.
            Container.RegisterInstance(TrayService, new ContainerControlledLifetimeManager());


            // IMainShell must resolve to a Window, or this cast throws; when the window is already
            // visible, no processes are started here.
            var w = (Window)Container.Resolve(typeof(IMainShell));
            if (w.IsVisible == false)
            {
                var capt = (IIndexAndCapture)Container.Resolve(typeof(IIndexAndCapture));
                capt.SetToTrayModeCapture();
                capt.StartAllProcesses();
            }
        }

        #endregion
    }
}
