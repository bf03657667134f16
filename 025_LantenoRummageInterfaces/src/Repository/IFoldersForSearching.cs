using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored folder to search
    /// </summary>
    public interface IFoldersForSearching : IBaseObj
    {
    }
}
