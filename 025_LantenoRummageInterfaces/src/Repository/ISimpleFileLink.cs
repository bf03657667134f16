using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A captured file as search results list it
    /// </summary>
    public interface ISimpleFileLink : ISimpleBaseObj
    {
        /// <summary>
        /// Name of the file
        /// </summary>
        string OriginalName { get; set; }
    }
}
