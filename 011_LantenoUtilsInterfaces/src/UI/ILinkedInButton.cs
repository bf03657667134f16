namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// Interface to support a linkedin api button
    /// allows access to LinkedIn contacts
    /// </summary>
    public interface ILinkedInButton
    {
        /// <summary>
        /// Sets the users access token
        /// </summary>
        string AccessToken { get; set; }
    }
}
