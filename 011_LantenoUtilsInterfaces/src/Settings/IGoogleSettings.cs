namespace  Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Things we need to show in prefs for google option
    /// </summary>
    public interface IGoogleSettings
    {        
        /// <summary>
        /// Google authorization access token
        /// </summary>
        string GoogleAccessToken { get; set; }

        /// <summary>
        /// Google refresh token, kept to get new access tokens
        /// </summary>
        string GoogleRefreshToken { get; set; }
    }
}
