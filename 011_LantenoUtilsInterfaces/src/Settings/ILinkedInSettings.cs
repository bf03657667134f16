namespace Lanteno.Utils.Interfaces.Settings
{
    /// <summary>
    /// Things To Show in preferences for linkedin option
    /// </summary>
    public interface ILinkedInSettings
    {
        /// <summary>
        /// Linkedin access token
        /// </summary>
        string LinkedInAccessToken { get; set; }

        /// <summary>
        /// When the Linkedin access token was last set (UTC)
        /// </summary>
        System.DateTime LinkedInContactsTokenLastRefreshed { get; set; }

    }
}
