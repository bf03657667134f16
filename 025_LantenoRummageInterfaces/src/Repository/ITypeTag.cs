using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag type
    /// </summary>
    public interface ITypeTag : IBaseObj
    {
        /// <summary>
        /// Name of the type
        /// </summary>
        string TypeName { get; set; }

        /// <summary>
        /// Description of the type
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// The hard coded master tag last asked for with this type
        /// </summary>
        RummageHardCodedMasterTags RummageHardCodedMasterTagType { get; set; }

        /// <summary>
        /// Mark the type as the given hard coded tag type
        /// </summary>
        /// <param name="tagType">The hard coded tag type</param>
        void SetRummageHardCodedTagType(RummageHardCodedTagTypes tagType);

        /// <summary>
        /// Tags of this type
        /// </summary>
        /// <param name="numberToGet">Most tags to return, -1 for all</param>
        /// <returns>The tags</returns>
        IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet);

        /// <summary>
        /// Tags of this type
        /// </summary>
        /// <param name="numberToGet">Most tags to return, -1 for all</param>
        /// <param name="numberToSkip">Tags to skip first, -1 for none</param>
        /// <returns>The tags</returns>
        IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, int numberToSkip);

        /// <summary>
        /// Tags of this type whose text contains the search text
        /// </summary>
        /// <param name="numberToGet">Most tags to return, -1 for all</param>
        /// <param name="searchText">Text to look for</param>
        /// <returns>The tags</returns>
        IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText);

        /// <summary>
        /// Tags of this type whose text contains the search text
        /// </summary>
        /// <param name="numberToGet">Most tags to return, -1 for all</param>
        /// <param name="searchText">Text to look for</param>
        /// <param name="numberToSkip">Tags to skip first, -1 for none</param>
        /// <returns>The tags</returns>
        IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText, int numberToSkip);

        /// <summary>
        /// Tags of this type whose text contains the search text, read in the given unit of work
        /// </summary>
        /// <param name="numberToGet">Most tags to return, -1 for all</param>
        /// <param name="searchText">Text to look for</param>
        /// <param name="numberToSkip">Tags to skip first, -1 for none</param>
        /// <param name="unitOfWork">Unit of work to read in</param>
        /// <returns>The tags</returns>
        IQueryable<ISimpleTag> GetTagsMatchingType(int numberToGet, string searchText, int numberToSkip, IUnitOfWork unitOfWork);
    }
}
