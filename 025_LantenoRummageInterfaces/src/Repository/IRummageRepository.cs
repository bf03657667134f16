using System.Linq;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Lists;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// The Rummage repository: reads, makes, saves and deletes the records of the Rummage
    /// database, and keeps the settings named by <see cref="RummageSettingEnum"/>
    /// </summary>
    public interface IRummageRepository : IRepository<RummageSettingEnum>
    {
        /// <summary>
        /// Refreshes the lists that show records after the records change
        /// </summary>
        IListRefresher ListRefresher { get; }

        /// <summary>
        /// Return the tags of the given type as a IQuerable result set
        /// </summary>
        /// <typeparam name="T">Type of tag record</typeparam>
        /// <param name="unitOfWork">Unit of work to read in</param>
        /// <param name="tagType">The type the tags must have</param>
        /// <returns>The tags</returns>
        IQueryable<T> GetIQuerableListOfRecordsFilteredByType<T>(IUnitOfWork unitOfWork, ITypeTag tagType) where T : IBaseTag;
    }
}
