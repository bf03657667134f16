using System;
using System.IO;
using System.Linq;
using Lanteno.Rummage.Business;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Rummage.Tests.Start;
using Unity;
using Xunit;

namespace Rummage.Tests.Business
{
    /// <summary>
    /// The business unit factory as the start registers it, on a database in a temp folder.
    /// </summary>
    [Collection("Database")]
    public class HardCodedTagTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IUnityContainer container;
        private readonly IRummageRepository repo;

        public HardCodedTagTests()
        {
            container = new RummageHeadlessBootstrapper(dataFolder).RunAndGetContainer();
            repo = container.Resolve<IRummageRepository>();
        }

        public void Dispose()
        {
            container.Resolve<IIndexer>().CloseDownIndexer();
            ((IDisposable)repo).Dispose();
            Directory.Delete(dataFolder, true);
        }

        /// <summary>
        /// Asks for the master tag Date with its date groups, the tag type Folder Type and the tags
        /// of the extension JPG, in a unit of work of its own; the count of tags stored after.
        /// </summary>
        private int AskForTags(IBusinessUnitFactory factory)
        {
            IUnitOfWork uow = repo.GetNewUnitOfWork();
            try
            {
                IBaseTag date = factory.GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.Date);
                factory.SetupDynamicData(ref uow);
                factory.SetupDynamicData(ref uow);
                Assert.Equal(14, date.DynamicChildTags.Count);
                factory.GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.FolderType);
                Assert.Equal(".JPG", factory.AddFileExtTagsIfMissing(ref uow, "jpg", null)[0].TagData);
                factory.AddFileExtTagsIfMissing(ref uow, " .Jpg", null);
                uow.CommitChanges();
                return repo.GetIQuerableListOfRecords<IBaseTag>(uow).Count();
            }
            finally
            {
                uow.Dispose();
            }
        }

        [Fact]
        public void MasterTagsTagTypesDateGroupsAndExtensionTagsAreMadeOnceHoweverOftenAskedFor()
        {
            int tagsMade = AskForTags(container.Resolve<IBusinessUnitFactory>());
            // Again through the same factory, then through a new one with nothing cached, as after
            // a restart.
            Assert.Equal(tagsMade, AskForTags(container.Resolve<IBusinessUnitFactory>()));
            Assert.Equal(tagsMade, AskForTags(new BusinessUnitFactory(container)));

            using (IUnitOfWork uow = repo.GetNewUnitOfWork())
            {
                Assert.Single(repo.GetIQuerableListOfRecords<IBaseTag>(uow).Where(t => t.HashOfTagData == "DATE"));
                ITagText jpg = repo.GetIQuerableListOfRecords<ITagText>(uow).Single(t => t.HashOfTagData == ".JPG");
                Assert.Equal(RummageHardCodedMasterTags.FileExtensionType, jpg.IParentTag.RummageHardCodedMasterTagType);
                Assert.Equal("PictureVideoSoundExtensionType", jpg.ITypeOfTag.TypeName);
                Assert.Single(repo.GetIQuerableListOfRecords<ITagText>(uow).Where(t => t.HashOfTagData == "IMAGES"));
                Assert.Single(repo.GetIQuerableListOfRecords<ITypeTag>(uow).Where(t => t.TypeName == "FolderType"));
                Assert.Single(repo.GetIQuerableListOfRecords<ITypeTag>(uow).Where(t => t.TypeName == "MasterTag"));
            }
        }
    }
}
