/*
 * Registers one FileTypeService as the shared IFileTypeService when Prism initializes this module.
 * The container comes in through the constructor and is used later in Initialize, so construction
 * must come first. A small holder class pairs an icon file-and-parameter string with a full type
 * description.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;

using Lanteno.Utils.Interfaces.Other;

namespace Lanteno.Utils.SimpleFiles
{
    [Module(ModuleName = "FileExtTypeModule")]
    public class FileExtTypeModule : IModule
    {
        public void Initialize()
        {
            // Prism calls Initialize after construction, so Container is already set here.
            RegisterViewsAndServices();
        }

        private IUnityContainer Container;
        public FileExtTypeModule(IUnityContainer container)
        {
            this.Container = container;
        }

        protected void RegisterViewsAndServices()
        {
            IFileTypeService thisService = new FileTypeService();
            // ContainerControlledLifetimeManager keeps this instance in the container, so every
            // resolve of IFileTypeService returns the same object.
            Container.RegisterInstance<IFileTypeService>(thisService, new ContainerControlledLifetimeManager());

        }

    }


    /// <summary>
    /// Plain holder with no validation; either string may be null or empty.
    /// </summary>
    public class TypeIconsAndFullNames
    {
        public TypeIconsAndFullNames(string iconTypeFileAndParam, string fullTypeDescrip)
        {
            IconTypeFileAndParam = iconTypeFileAndParam;
            FullTypeDescription = fullTypeDescrip;
        }

        private string _iconTypeFileAndParam;
        private string _fullTypeDescription;

        public string IconTypeFileAndParam
        {
            get { return _iconTypeFileAndParam; }
            set { _iconTypeFileAndParam = value; }
        }

        public string FullTypeDescription
        {
            get { return _fullTypeDescription; }
            set { _fullTypeDescription = value; }
        }
    }

}
