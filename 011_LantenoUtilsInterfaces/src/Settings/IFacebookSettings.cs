namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Things We need to show in prefs for facebook option
    /// </summary>
    public interface IFacebookSettings
    {        
        /// <summary>
        /// Facebook authorization access token
        /// </summary>
        string FacebookAccessToken { get; set; }
        /// <summary>
        /// AppId for the app key the user is currently using
        /// </summary>
        string AppId { get;}
    }
}
