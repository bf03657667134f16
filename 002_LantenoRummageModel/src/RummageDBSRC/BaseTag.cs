using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// A stored tag. The kinds of tag data (text, date ...) are subclasses whose tables are joined
    /// to BaseTag by OID. A tag of a type is unique by its data (HashOfTagData).
    /// </summary>
    public class BaseTag : BaseObj, IBaseTag
    {
        /// <summary>
        /// XPO calls this constructor when it loads or creates the record in a given session.
        /// </summary>
        public BaseTag(Session session)
            : base(session)
        {
        }

        #region Properties
        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue("Description", ref fDescription, value); }
        }

        /// <summary>
        /// The tag's type; the TypeOfTag column raw SQL filters on.
        /// </summary>
        public TypeTag TypeOfTag
        {
            get { return fTypeOfTag; }
            set { SetPropertyValue("TypeOfTag", ref fTypeOfTag, value); }
        }

        /// <summary>
        /// The tag this tag comes under.
        /// </summary>
        public BaseTag ParentTag
        {
            get { return fParentTag; }
            set { SetPropertyValue("ParentTag", ref fParentTag, value); }
        }

        /// <summary>
        /// The image shown with the tag.
        /// </summary>
        public AssociatedImage TagImage
        {
            get { return fTagImage; }
            set { SetPropertyValue("TagImage", ref fTagImage, value); }
        }

        public RummageHardCodedMasterTags RummageHardCodedMasterTagType
        {
            get { return fRummageHardCodedMasterTagType; }
            set { SetPropertyValue("RummageHardCodedMasterTagType", ref fRummageHardCodedMasterTagType, value); }
        }

        /// <summary>
        /// The tag's data in the form tags are compared in (upper case text); set with the data.
        /// </summary>
        [Indexed("TypeOfTag", Unique = true)]
        public string HashOfTagData
        {
            get { return fHashOfTagData; }
            set { SetPropertyValue("HashOfTagData", ref fHashOfTagData, value); }
        }

        public bool IncludeTagInTxtContentSearches
        {
            get { return fIncludeTagInTxtContentSearches; }
            set { SetPropertyValue("IncludeTagInTxtContentSearches", ref fIncludeTagInTxtContentSearches, value); }
        }

        public bool IsPrimaryTag
        {
            get { return fIsPrimaryTag; }
            set { SetPropertyValue("IsPrimaryTag", ref fIsPrimaryTag, value); }
        }

        /// <summary>
        /// The tag as text for display; a subclass shows its data.
        /// </summary>
        public virtual string TagAsTxt
        {
            get { return HashOfTagData; }
        }

        /// <summary>
        /// Child tags worked out in memory (the date groups under the Date master tag); they live
        /// with this object only.
        /// </summary>
        public IList<ISimpleTag> DynamicChildTags
        {
            get { return fDynamicChildTags; }
        }

        /// <summary>
        /// Number of files linked to the tag.
        /// </summary>
        public int CountOfLinkedFiles
        {
            get { return Convert.ToInt32(Session.ExecuteScalar("select count(*) from FileTagAssociation where AssociatedTag = @p0", new object[] { Oid })); }
        }
        #endregion

        #region Interface Properties
        ITypeTag ISimpleTag.ITypeOfTag
        {
            get { return TypeOfTag; }
            set
            {
                if (!ReferenceEquals(value, TypeOfTag))
                {
                    TypeOfTag = (TypeTag)value;
                }
            }
        }

        IBaseTag ISimpleTag.IParentTag
        {
            get { return ParentTag; }
            set
            {
                if (!ReferenceEquals(value, ParentTag))
                {
                    ParentTag = (BaseTag)value;
                }
            }
        }

        IAssociatedImage ISimpleTag.ITagImage
        {
            get { return TagImage; }
            set
            {
                if (!ReferenceEquals(value, TagImage))
                {
                    TagImage = (AssociatedImage)value;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Every stored tag, read in the given unit of work.
        /// </summary>
        public static IQueryable<IBaseTag> GetAllTags(IUnitOfWork unitOfWork)
        {
            return new XPQuery<BaseTag>((Session)unitOfWork);
        }

        /// <summary>
        /// The dynamic and stored child tags whose text contains the search text, read in the
        /// tag's own unit of work.
        /// </summary>
        public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText)
        {
            return MatchingChildTags(numberToGet, searchText, UnitOfWork);
        }

        /// <summary>
        /// The dynamic and stored child tags whose text contains the search text (any case); a
        /// numberToGet of -1 returns them all.
        /// </summary>
        public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText, IUnitOfWork unitOfWork)
        {
            IEnumerable<ISimpleTag> storedChildren = new XPQuery<BaseTag>((Session)unitOfWork).Where(t => t.ParentTag != null && t.ParentTag.Oid == Oid);
            return Page(DynamicChildTags.Concat(storedChildren).Where(t => TextMatches(t, searchText)), numberToGet, -1);
        }

        /// <summary>
        /// The types of this tag's stored child tags, each once.
        /// </summary>
        public IQueryable<ITypeTag> TypesUsedInChildrenOfTag(IUnitOfWork unitOfWork)
        {
            return new XPQuery<BaseTag>((Session)unitOfWork).Where(t => t.ParentTag != null && t.ParentTag.Oid == Oid && t.TypeOfTag != null)
                .Select(t => t.TypeOfTag).Distinct().ToList().AsQueryable();
        }

        /// <summary>
        /// The tag's text, which lists and the tag box show and match.
        /// </summary>
        public override string ToString()
        {
            return TagAsTxt;
        }

        /// <summary>
        /// True for an empty search text, or when the tag's text contains it in any case.
        /// </summary>
        internal static bool TextMatches(ISimpleTag tag, string searchText)
        {
            return string.IsNullOrEmpty(searchText)
                   || (tag.TagAsTxt != null && tag.TagAsTxt.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The tags after numberToSkip, at most numberToGet of them; -1 skips none or takes all.
        /// </summary>
        internal static IQueryable<ISimpleTag> Page(IEnumerable<ISimpleTag> tags, int numberToGet, int numberToSkip)
        {
            if (numberToSkip > 0)
            {
                tags = tags.Skip(numberToSkip);
            }
            if (numberToGet >= 0)
            {
                tags = tags.Take(numberToGet);
            }
            return tags.ToList().AsQueryable();
        }
        #endregion

        #region Internal Implementation
        private string fDescription;
        private TypeTag fTypeOfTag;
        private BaseTag fParentTag;
        private AssociatedImage fTagImage;
        private RummageHardCodedMasterTags fRummageHardCodedMasterTagType;
        private string fHashOfTagData;
        private bool fIncludeTagInTxtContentSearches;
        private bool fIsPrimaryTag;
        private readonly IList<ISimpleTag> fDynamicChildTags = new List<ISimpleTag>();
        #endregion
    }
}
