namespace Lanteno.Utils.Interfaces.UI
{
    ///<summary>
    ///</summary>
    public interface ILantenoView
    {
        /// <summary>
        /// The ViewModel
        /// </summary>
        ILantenoViewModel ViewModel { get; set; }
    }
}
