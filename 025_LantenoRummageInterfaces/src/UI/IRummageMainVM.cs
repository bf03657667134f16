using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.Interfaces.UI
{
    /// <summary>
    /// The view model of the main Rummage view
    /// </summary>
    public interface IRummageMainVM : ILantenoViewModel
    {
    }
}
