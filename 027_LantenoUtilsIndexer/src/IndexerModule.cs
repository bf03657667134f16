using System.IO;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Lanteno.Utils.Indexer
{
    /// <summary>
    /// Registers the text reader, the indexer and the searcher, all on one index folder. The
    /// folder is IFileIndexSettings.IndexLocation when set, otherwise "Index" beside the database.
    /// </summary>
    [ModuleDependency("SettingsModule")]
    [Module(ModuleName = "IndexerModule")]
    public class IndexerModule : IModule
    {
        private IUnityContainer Container;

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        /// <summary>
        /// Unity supplies the container when it builds the module.
        /// </summary>
        public IndexerModule(IUnityContainer container)
        {
            Container = container;
        }

        protected void RegisterViewsAndServices()
        {
            string indexPath = IndexLocation();

            IFileTextReader textReader = new FileTextReader();
            IIndexer indexer = new FileIndexer(indexPath);
            indexer.CreateEmptyIndexIfNotExist(indexPath);
            IIndexSearcher searcher = new FileIndexSearcher(indexPath);

            Container.RegisterInstance<IFileTextReader>(textReader, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IIndexer>(indexer, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<IIndexSearcher>(searcher, new ContainerControlledLifetimeManager());
        }

        private string IndexLocation()
        {
            DirectoryInfo location = Container.Resolve<IFileIndexSettings>().IndexLocation;
            if (location != null)
            {
                return location.FullName;
            }

            IDBConnectionInfo dbInfo = Container.Resolve<IDBConnectionInfo>();
            return Path.Combine(dbInfo.DBLocation, "Index");
        }
    }
}
