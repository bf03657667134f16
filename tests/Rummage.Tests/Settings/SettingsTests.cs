/*
 * Checks the settings layer that the headless bootstrapper wires up on a database in a temp
 * folder. Values are written either through the typed settings services or, for the global level,
 * straight through the repository. They are then read back after a restart, at the user level with
 * global fallback, or through the settings screen's view model. SettingAppModule is resolved
 * before each SettingViewModel is built. Tests run one at a time in the "Database" collection,
 * since the connection is static.
 */
using System;
using System.IO;
using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Utils.Settings.UI;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Settings
{
    /// <summary>
    /// The settings as the start gets them: its modules on a database in a temp folder (one test
    /// at a time, as the connection is static).
    /// </summary>
    [Collection("Database")]
    public class SettingsTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IUnityContainer container;

        public SettingsTests()
        {
            container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();
        }

        public void Dispose()
        {
            ((IDisposable)container.Resolve<IRummageRepository>()).Dispose();
            // Deleted only after the repository is disposed above.
            Directory.Delete(dataFolder, true);
        }

        /// <summary>
        /// Stores a value at the global level, as a setting shared by all users would be.
        /// </summary>
        private void StoreGlobalSetting(RummageSettingEnum setting, string value)
        {
            IRummageRepository repository = container.Resolve<IRummageRepository>();
            using (IUnitOfWork unitOfWork = repository.GetNewUnitOfWork())
            {
                // The last argument creates the global record if it is missing.
                ISettingItem<string> global = repository.GetSetting<string>(setting, false, SettingLevel.Global, unitOfWork, true);
                global.SettingValue = value;
                // The value is serialized before saving, so the stored record holds the new value
                // when the commit runs.
                global.SerializeSetting();
                global.Save();
                unitOfWork.CommitChanges();
            }
        }

        [Fact]
        public void SettingsSetBeforeARestartAreReadAfterIt()
        {
            container.Resolve<IFileIndexAndCaptureSettings>().UserDefinedFoldersToScan = @"C:\Docs;D:\Music";
            container.Resolve<IFileIndexAndCaptureSettings>().CurrentMajorOperation = MajorOperation.FullRescan;
            container.Resolve<IRummageSettings>().NumberOfTimesSoftwareLoaded = 3;
            ((IDisposable)container.Resolve<IRummageRepository>()).Dispose();

            IUnityContainer restarted = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();

            var captureSettings = restarted.Resolve<IFileIndexAndCaptureSettings>();
            Assert.Equal(@"C:\Docs;D:\Music", captureSettings.UserDefinedFoldersToScan);
            Assert.Equal(MajorOperation.FullRescan, captureSettings.CurrentMajorOperation);
            Assert.Equal(3, restarted.Resolve<IRummageSettings>().NumberOfTimesSoftwareLoaded);
        }

        [Fact]
        public void SettingMissingAtTheUserLevelIsReadFromTheGlobalLevelAndWrittenAtTheUserLevel()
        {
            var captureSettings = container.Resolve<IFileIndexAndCaptureSettings>();
            StoreGlobalSetting(RummageSettingEnum.FileExtensionsIgnoredByCapture, ".tmp");

            // There is no user-level value yet, so the read falls back to the global ".tmp".
            Assert.Equal(".tmp", captureSettings.FileExtensionsIgnoredByCapture);

            // The write goes to the user level and leaves the global record as it was.
            captureSettings.FileExtensionsIgnoredByCapture = ".bak";

            Assert.Equal(".bak", captureSettings.FileExtensionsIgnoredByCapture);
            var stored = container.Resolve<ISettingsService>().GetAllSettings().Where(s => s.Name == "FileExtensionsIgnoredByCapture");
            // Two rows are stored, one per level. Ordered by level, global sorts first, giving
            // ".tmp" then ".bak".
            Assert.Equal(new[] { ".tmp", ".bak" }, stored.OrderBy(s => s.SettingLevel).Select(s => s.SettingValueAsObject));
        }

        [Fact]
        public void SettingsScreenListsTheStoredSettingsByLevelAndFiltersThemByName()
        {
            container.Resolve<IFileIndexAndCaptureSettings>().UserDefinedFoldersToScan = @"C:\Docs";
            container.Resolve<IFileIndexAndCaptureSettings>().UserDefinedFoldersNotToScan = @"C:\Temp";
            StoreGlobalSetting(RummageSettingEnum.FileExtensionsIgnoredByCapture, ".tmp");
            // Resolved before the view model is constructed.
            container.Resolve<SettingAppModule>();

            var screen = new SettingViewModel();

            // CurrentMinorOperation is stored by the business module's progress service at start.
            Assert.Equal(new[] { "CurrentMinorOperation", "UserDefinedFoldersNotToScan", "UserDefinedFoldersToScan" }, screen.UserSettings.Select(s => s.Name).OrderBy(n => n));
            // Nothing is stored at workstation level, and the global level holds only the value
            // written through the repository.
            Assert.Empty(screen.WorkstationSettings);
            Assert.Equal(new[] { "FileExtensionsIgnoredByCapture" }, screen.GlobalSettings.Select(s => s.Name));

            // The filter ignores case and matches part of a name: "notto" finds
            // "UserDefinedFoldersNotToScan" only, which empties the global list.
            screen.SearchText = "notto";

            Assert.Equal(new[] { "UserDefinedFoldersNotToScan" }, screen.UserSettings.Select(s => s.Name));
            Assert.Empty(screen.GlobalSettings);
        }

        [Fact]
        public void SaveStoresTheValuesEditedOnTheSettingsScreenAndKeepsTheOthers()
        {
            var captureSettings = container.Resolve<IFileIndexAndCaptureSettings>();
            captureSettings.UserDefinedFoldersToScan = @"C:\Docs";
            container.Resolve<IRummageSettings>().NumberOfTimesSoftwareLoaded = 3;
            container.Resolve<SettingAppModule>();
            var screen = new SettingViewModel();

            screen.UserSettings.Single(s => s.Name == "UserDefinedFoldersToScan").SettingValueAsObject = @"E:\Photos";
            // Save writes the edited value back, so the settings service reads "E:\Photos", while
            // the unedited NumberOfTimesSoftwareLoaded keeps its 3.
            screen.SaveSetting.Execute(null);

            Assert.Equal(@"E:\Photos", captureSettings.UserDefinedFoldersToScan);
            Assert.Equal(3, container.Resolve<IRummageSettings>().NumberOfTimesSoftwareLoaded);
        }
    }
}
