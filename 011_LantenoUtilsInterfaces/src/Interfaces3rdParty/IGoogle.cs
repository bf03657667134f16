using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// Interface to handle connecting to google data via the google api
    /// </summary>
    public interface IGoogle
    {
        /// <summary>
        /// Returns a list of icontacts from google contacts
        /// </summary>
        /// <param name="accessToken">The access token for the logged in google user</param>
        /// <returns>A list of google contacts as icontact objects</returns>
        List<IContact> GetContactsFromGoogle(string accessToken);

        /// <summary>
        /// Get a users avatar from google given there access token
        /// </summary>
        /// <param name="accessToken">Google id for the person</param>
        /// <returns></returns>
        byte[] FetchUserAvatar(string accessToken);
    }
}
