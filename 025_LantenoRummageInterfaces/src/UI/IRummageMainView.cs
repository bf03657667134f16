using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.Interfaces.UI
{
    /// <summary>
    /// The main Rummage view
    /// </summary>
    public interface IRummageMainView : ILantenoView
    {
        /// <summary>
        /// Put the keyboard focus in the search box
        /// </summary>
        /// <param name="openAssistant">Also open the search assistant</param>
        void GiveSearchBoxKeyboardFocus(bool openAssistant = true);
    }
}
