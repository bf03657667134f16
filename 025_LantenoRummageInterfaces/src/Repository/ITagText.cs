using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag holding text
    /// </summary>
    public interface ITagText : ITagBaseTagWithData<string>
    {
        /// <summary>
        /// Link this tag to the files already captured whose text holds it
        /// </summary>
        /// <param name="indexSearcher">Searches the text index</param>
        /// <param name="unitOfWork">Unit of work to work in, or null for the tag's own</param>
        void RetrospectiveTag(IIndexSearcher indexSearcher, IUnitOfWork unitOfWork);
    }
}
