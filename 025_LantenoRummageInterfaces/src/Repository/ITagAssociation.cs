using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored link to a file
    /// </summary>
    public interface ITagAssociation : IBaseObj
    {
    }
}
