using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A stored tag
    /// </summary>
    public interface IBaseTag : ISimpleTag, IBaseObj
    {
    }
}
