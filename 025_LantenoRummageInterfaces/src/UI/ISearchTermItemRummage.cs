using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.Interfaces.UI
{
    /// <summary>
    /// A search term of the Rummage search box
    /// </summary>
    public interface ISearchTermItemRummage : ISearchTermItem
    {
    }
}
