using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// Stored data of a tag kept on this machine only
    /// </summary>
    public interface IBaseTagLocalMetadata : IBaseObj
    {
    }
}
