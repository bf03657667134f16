using System.Linq;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Microsoft.Practices.Prism.Modularity;
using Lanteno.Utils.Interfaces.Settings;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Interfaces;
using Lanteno.Utils.LoggingCore;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Rummage.Model.Helpers;
using DevExpress.Xpo;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.Enums;
/// <summary>
/// service provider - main unity comtainer, which is filled in each module by interface defined model
/// </summary>
namespace Lanteno.Rummage.Model
{
  /// <summary>
  /// Prism finds and loads this module by this name.
  /// </summary>
  [Module(ModuleName = "ModelModule")]
  public class XPOModelModule : IModule
  {
    /// <summary>
    /// Static so other classes in this assembly can reach the container after the module has been
    /// constructed.
    /// </summary>
    internal static IUnityContainer Container;

    public void Initialize()
    {
      RegisterViewsAndServices();
    }
    public XPOModelModule(IUnityContainer container)
    {
      Container = container;
    }

    protected void RegisterViewsAndServices()
    {
      // The connection details must already be registered in the container by the start, before
      // the modules load; otherwise Resolve fails and this module does not start.
      IDBConnectionInfo connectionInfo = (IDBConnectionInfo)Container.Resolve(typeof(IDBConnectionInfo));

      IRummageRepository rrepository = new Repository(connectionInfo.DBLocation, connectionInfo.DBName, connectionInfo.DBStoreType);

      // ContainerControlledLifetimeManager keeps this one repository for the life of the
      // container, so every module resolving IRummageRepository gets the same database connection.
      Container.RegisterInstance<IRummageRepository>(rrepository, new ContainerControlledLifetimeManager());


      // Each record and query mapping below gets its own InjectionConstructor (Unity does not
      // let registrations share one); it makes Unity call the constructor that takes a Session,
      // so each resolve needs a Session from the container or a resolver override.
      Container.RegisterType<IBaseTag, BaseTag>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagDate, TagDate>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagText, TagText>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagLongText, TagLongText>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagBool, TagBool>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagDecimal, TagDecimal>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagInt, TagInt>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFileLink, FileLink>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagCollectionHeader, TagCollectionHeader>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITypeTag, TypeTag>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFileTagCollectionAssociation, FileTagCollectionAssociation>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFileTagAssociation, FileTagAssociation>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagCollectionHeader, TagCollectionHeader>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagCollectionMember, TagCollectionMember>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<ITagAssociation, TagAssociation>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IAssociatedImage, AssociatedImage>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IAssociatedImageFileThumbNail, AssociatedImageFileThumbNail>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IBaseTagLocalMetadata, BaseTagLocalMetadata>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFileImport, FileImport>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFoldersForSearching, FoldersForSearching>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IFileForAnalysis, FileForAnalysis>(new InjectionConstructor(typeof(Session)));
      


      // Each IQueryable mapping lets callers build LINQ queries over the stored class while seeing
      // only its interface; a later RegisterType for the same interface replaces the earlier one.
      Container.RegisterType<IQueryable<ITagDate>, XPQuery<TagDate>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IBaseTag>, XPQuery<BaseTag>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagDate>, XPQuery<TagDate>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagText>, XPQuery<TagText>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagLongText>, XPQuery<TagLongText>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagBool>, XPQuery<TagBool>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagDecimal>, XPQuery<TagDecimal>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagInt>, XPQuery<TagInt>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFileLink>, XPQuery<FileLink>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagCollectionHeader>, XPQuery<TagCollectionHeader>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITypeTag>, XPQuery<TypeTag>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFileTagCollectionAssociation>, XPQuery<FileTagCollectionAssociation>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFileTagAssociation>, XPQuery<FileTagAssociation>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagCollectionHeader>, XPQuery<TagCollectionHeader>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagCollectionMember>, XPQuery<TagCollectionMember>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ITagAssociation>, XPQuery<TagAssociation>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IAssociatedImage>, XPQuery<AssociatedImage>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IAssociatedImageFileThumbNail>, XPQuery<AssociatedImageFileThumbNail>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IBaseTagLocalMetadata>, XPQuery<BaseTagLocalMetadata>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFileImport>, XPQuery<FileImport>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFoldersForSearching>, XPQuery<FoldersForSearching>>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<IFileForAnalysis>, XPQuery<FileForAnalysis>>(new InjectionConstructor(typeof(Session)));
      

      // Registered without a lifetime manager, so each resolve of IUnitOfWork yields a new
      // LantenoUnitOfWork instead of sharing one.
      Container.RegisterType(typeof(IUnitOfWork), typeof(LantenoUnitOfWork));

      //
      //  type name mapping
      //
      // Settings get a Session-based constructor of their own, separate from the tag records.
      Container.RegisterType<ISettingBaseItem, Setting>(new InjectionConstructor(typeof(Session)));
      Container.RegisterType<IQueryable<ISettingBaseItem>, XPQuery<Setting>>(new InjectionConstructor(typeof(Session)));

      //hardcoded date group
      // This mapping is built from a DateTimeSpecialEnum value and an IBaseTag rather than a
      // Session, so both must be supplied when it is resolved.
      Container.RegisterType<ITagHardCodedDateGroup, TagHardCodedDateGroup>(new InjectionConstructor(typeof(DateTimeSpecialEnum), typeof(IBaseTag)));




    }

  }
}
