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

    private InjectionConstructor fIc;

    /// <summary>
    /// Unity ties an injection member to the one registration it is given, so each read hands out
    /// a new copy of the constructor selector last assigned.
    /// </summary>
    private InjectionConstructor ic
    {
      get { return new InjectionConstructor(fIc.Data); }
      set { fIc = value; }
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


      // Every record and query mapping below takes the same InjectionConstructor (a copy each, see
      // ic); it makes Unity call the constructor that takes a Session, so each resolve needs a
      // Session from the container or a resolver override.
      ic = new InjectionConstructor(typeof(Session));

      Container.RegisterType<IBaseTag, BaseTag>(ic);
      Container.RegisterType<ITagDate, TagDate>(ic);
      Container.RegisterType<ITagText, TagText>(ic);
      Container.RegisterType<ITagLongText, TagLongText>(ic);
      Container.RegisterType<ITagBool, TagBool>(ic);
      Container.RegisterType<ITagDecimal, TagDecimal>(ic);
      Container.RegisterType<ITagInt, TagInt>(ic);
      Container.RegisterType<IFileLink, FileLink>(ic);
      Container.RegisterType<ITagCollectionHeader, TagCollectionHeader>(ic);
      Container.RegisterType<ITypeTag, TypeTag>(ic);
      Container.RegisterType<IFileTagCollectionAssociation, FileTagCollectionAssociation>(ic);
      Container.RegisterType<IFileTagAssociation, FileTagAssociation>(ic);
      Container.RegisterType<ITagCollectionHeader, TagCollectionHeader>(ic);
      Container.RegisterType<ITagCollectionMember, TagCollectionMember>(ic);
      Container.RegisterType<ITagAssociation, TagAssociation>(ic);
      Container.RegisterType<IAssociatedImage, AssociatedImage>(ic);
      Container.RegisterType<IAssociatedImageFileThumbNail, AssociatedImageFileThumbNail>(ic);
      Container.RegisterType<IBaseTagLocalMetadata, BaseTagLocalMetadata>(ic);
      Container.RegisterType<IFileImport, FileImport>(ic);
      Container.RegisterType<IFoldersForSearching, FoldersForSearching>(ic);
      Container.RegisterType<IFileForAnalysis, FileForAnalysis>(ic);
      


      // Each IQueryable mapping lets callers build LINQ queries over the stored class while seeing
      // only its interface; a later RegisterType for the same interface replaces the earlier one.
      Container.RegisterType<IQueryable<ITagDate>, XPQuery<TagDate>>(ic);
      Container.RegisterType<IQueryable<IBaseTag>, XPQuery<BaseTag>>(ic);
      Container.RegisterType<IQueryable<ITagDate>, XPQuery<TagDate>>(ic);
      Container.RegisterType<IQueryable<ITagText>, XPQuery<TagText>>(ic);
      Container.RegisterType<IQueryable<ITagLongText>, XPQuery<TagLongText>>(ic);
      Container.RegisterType<IQueryable<ITagBool>, XPQuery<TagBool>>(ic);
      Container.RegisterType<IQueryable<ITagDecimal>, XPQuery<TagDecimal>>(ic);
      Container.RegisterType<IQueryable<ITagInt>, XPQuery<TagInt>>(ic);
      Container.RegisterType<IQueryable<IFileLink>, XPQuery<FileLink>>(ic);
      Container.RegisterType<IQueryable<ITagCollectionHeader>, XPQuery<TagCollectionHeader>>(ic);
      Container.RegisterType<IQueryable<ITypeTag>, XPQuery<TypeTag>>(ic);
      Container.RegisterType<IQueryable<IFileTagCollectionAssociation>, XPQuery<FileTagCollectionAssociation>>(ic);
      Container.RegisterType<IQueryable<IFileTagAssociation>, XPQuery<FileTagAssociation>>(ic);
      Container.RegisterType<IQueryable<ITagCollectionHeader>, XPQuery<TagCollectionHeader>>(ic);
      Container.RegisterType<IQueryable<ITagCollectionMember>, XPQuery<TagCollectionMember>>(ic);
      Container.RegisterType<IQueryable<ITagAssociation>, XPQuery<TagAssociation>>(ic);
      Container.RegisterType<IQueryable<IAssociatedImage>, XPQuery<AssociatedImage>>(ic);
      Container.RegisterType<IQueryable<IAssociatedImageFileThumbNail>, XPQuery<AssociatedImageFileThumbNail>>(ic);
      Container.RegisterType<IQueryable<IBaseTagLocalMetadata>, XPQuery<BaseTagLocalMetadata>>(ic);
      Container.RegisterType<IQueryable<IFileImport>, XPQuery<FileImport>>(ic);
      Container.RegisterType<IQueryable<IFoldersForSearching>, XPQuery<FoldersForSearching>>(ic);
      Container.RegisterType<IQueryable<IFileForAnalysis>, XPQuery<FileForAnalysis>>(ic);
      

      // Registered without a lifetime manager, so each resolve of IUnitOfWork yields a new
      // LantenoUnitOfWork instead of sharing one.
      Container.RegisterType(typeof(IUnitOfWork), typeof(LantenoUnitOfWork));

      //
      //  type name mapping
      //
      ic = new InjectionConstructor(typeof(Session));
      // Settings get a Session-based constructor of their own, separate from the tag records.
      Container.RegisterType<ISettingBaseItem, Setting>(ic);
      Container.RegisterType<IQueryable<ISettingBaseItem>, XPQuery<Setting>>(ic);

      //hardcoded date group
      ic = new InjectionConstructor(typeof(DateTimeSpecialEnum), typeof(IBaseTag));
      // This mapping is built from a DateTimeSpecialEnum value and an IBaseTag rather than a
      // Session, so both must be supplied when it is resolved.
      Container.RegisterType<ITagHardCodedDateGroup, TagHardCodedDateGroup>(ic);




    }

  }
}
