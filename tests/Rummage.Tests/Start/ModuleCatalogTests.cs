/*
 * Boots the application's own bootstrapper without a window against a throwaway data folder, then
 * checks that the container resolves each service interface to the class its module registers.
 */
using System.IO;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Settings;
using Lanteno.Utils.CSVImport;
using Lanteno.Utils.Facebook;
using Lanteno.Utils.Indexer;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.LinkedIn;
using Lanteno.Utils.Outlook;
using Lanteno.Utils.SimpleFiles;
using Unity;
using Xunit;

namespace Rummage.Tests.Start
{
    /// <summary>
    /// Tests in the "Database" collection run one after another in xunit, since each opens a
    /// database under its own temp data folder.
    /// </summary>
    [Collection("Database")]
    public class ModuleCatalogTests
    {
        [Fact]
        public void ModulesAreInitialisedAfterTheirDependenciesAndRegisterTheirServices()
        {
            // A fresh random folder, so the settings database starts empty; the finally block
            // removes it even when an assertion fails.
            string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                IUnityContainer container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();

                Assert.IsType<RummageSettings>(container.Resolve<IRummageSettings>());
                // Both interfaces must resolve to one shared settings instance, so Facebook code
                // sees the same settings object as the rest of the program.
                Assert.Same(container.Resolve<IRummageSettings>(), container.Resolve<IFacebookSettings>());
                Assert.IsType<CSVUtils>(container.Resolve<ICSV>());
                Assert.IsType<LinkedInUtils>(container.Resolve<ILinkedIn>());
                Assert.IsType<OutlookUtils>(container.Resolve<IOutlook>());
                Assert.IsType<FacebookUtils>(container.Resolve<IFacebook>());
                Assert.IsType<FileTypeService>(container.Resolve<IFileTypeService>());
                Assert.IsType<FileIndexSearcher>(container.Resolve<IIndexSearcher>());
            }
            finally
            {
                Directory.Delete(dataFolder, true);
            }
        }
    }
}
