namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// Interface fo a facebook button
    /// allows access to facebook contacts
    /// </summary>
    public interface IFacebookButton
    {
        /// <summary>
        /// Sets the facebook app key
        /// </summary>
        string AppId { get; set; }

        /// <summary>
        /// Sets the users access token
        /// </summary>
        string AccessToken { get; set; }
    }
}
