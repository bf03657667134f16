using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag type (file extension, folder, first name ...); the type name is unique.
    /// </summary>
    public class TypeTag : BaseObj, ITypeTag
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public TypeTag(Session session)
            : base(session)
        {
        }

        #region Properties
        /// <summary>
        /// Name of the type; the TypeName column raw SQL looks types up by.
        /// </summary>
        [Indexed(Unique = true)]
        public string TypeName
        {
            get { return fTypeName; }
            set { SetPropertyValue("TypeName", ref fTypeName, value); }
        }

        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue("Description", ref fDescription, value); }
        }

        /// <summary>
        /// The hard coded master tag last asked for with this type.
        /// </summary>
        public RummageHardCodedMasterTags RummageHardCodedMasterTagType
        {
            get { return fRummageHardCodedMasterTagType; }
            set { SetPropertyValue("RummageHardCodedMasterTagType", ref fRummageHardCodedMasterTagType, value); }
        }

        /// <summary>
        /// The hard coded tag type this type is.
        /// </summary>
        public RummageHardCodedTagTypes RummageHardCodedTagType
        {
            get { return fRummageHardCodedTagType; }
            set { SetPropertyValue("RummageHardCodedTagType", ref fRummageHardCodedTagType, value); }
        }
        #endregion

        #region Methods
        public void SetRummageHardCodedTagType(RummageHardCodedTagTypes tagType)
        {
            RummageHardCodedTagType = tagType;
        }

        public IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet)
        {
            return GetTagsMatchingType(numberToGet, null, -1, UnitOfWork);
        }

        public IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, int numberToSkip)
        {
            return GetTagsMatchingType(numberToGet, null, numberToSkip, UnitOfWork);
        }

        public IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText)
        {
            return GetTagsMatchingType(numberToGet, searchText, -1, UnitOfWork);
        }

        public IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText, int numberToSkip)
        {
            return GetTagsMatchingType(numberToGet, searchText, numberToSkip, UnitOfWork);
        }

        /// <summary>
        /// The stored tags of this type whose text contains the search text (any case; null or
        /// empty for all), after numberToSkip of them, at most numberToGet (-1 for all).
        /// </summary>
        public IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText, int numberToSkip, IUnitOfWork unitOfWork)
        {
            return BaseTag.Page(new XPQuery<BaseTag>((Session)unitOfWork).Where(t => t.TypeOfTag != null && t.TypeOfTag.Oid == Oid)
                                    .AsEnumerable().Where(t => BaseTag.TextMatches(t, searchText)), numberToGet, numberToSkip);
        }
        #endregion

        #region Internal Implementation
        private string fTypeName;
        private string fDescription;
        private RummageHardCodedMasterTags fRummageHardCodedMasterTagType;
        private RummageHardCodedTagTypes fRummageHardCodedTagType;
        #endregion
    }
}
