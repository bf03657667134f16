namespace Lanteno.Utils.Interfaces.UI
{
    ///<summary>
    ///</summary>
    public interface ILantenoViewModel
    {
        /// <summary>
        /// The View
        /// </summary>
        ILantenoView View { get; set; }
    }
}
