using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A tag as the UI shows and searches it; stored tags and tags worked out in memory (date
    /// groups) both are one
    /// </summary>
    public interface ISimpleTag : ISimpleBaseObj
    {
        /// <summary>
        /// Description of the tag
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// The tag this tag comes under
        /// </summary>
        IBaseTag IParentTag { get; set; }

        /// <summary>
        /// The type of the tag
        /// </summary>
        ITypeTag ITypeOfTag { get; set; }

        /// <summary>
        /// The hard coded master tag this tag comes under
        /// </summary>
        RummageHardCodedMasterTags RummageHardCodedMasterTagType { get; set; }

        /// <summary>
        /// The image shown with the tag
        /// </summary>
        IAssociatedImage ITagImage { get; set; }

        /// <summary>
        /// The data of the tag in the form tags are compared in
        /// </summary>
        string HashOfTagData { get; }

        /// <summary>
        /// The tag as text for display
        /// </summary>
        string TagAsTxt { get; }

        /// <summary>
        /// Is the tag looked for in the text of files?
        /// </summary>
        bool IncludeTagInTxtContentSearches { get; set; }

        /// <summary>
        /// Is this a primary tag?
        /// </summary>
        bool IsPrimaryTag { get; set; }

        /// <summary>
        /// Child tags worked out in memory rather than stored
        /// </summary>
        IList<ISimpleTag> DynamicChildTags { get; }

        /// <summary>
        /// Number of files linked to the tag
        /// </summary>
        int CountOfLinkedFiles { get; }

        /// <summary>
        /// Child tags whose text contains the search text
        /// </summary>
        /// <param name="numberToGet">Most tags to return</param>
        /// <param name="searchText">Text to look for</param>
        /// <returns>The child tags</returns>
        IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText);

        /// <summary>
        /// Child tags whose text contains the search text, read in the given unit of work
        /// </summary>
        /// <param name="numberToGet">Most tags to return</param>
        /// <param name="searchText">Text to look for</param>
        /// <param name="unitOfWork">Unit of work to read in</param>
        /// <returns>The child tags</returns>
        IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText, IUnitOfWork unitOfWork);
    }
}
