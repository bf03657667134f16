namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// Interface for a Google Contacts button
    /// allows access to google contacts
    /// </summary>
    public interface IGoogleButton
    {
        /// <summary>
        /// Sets the users access token
        /// </summary>
        string AccessToken { get; set; }
    }
}
