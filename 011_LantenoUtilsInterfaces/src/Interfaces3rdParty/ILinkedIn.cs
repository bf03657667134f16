using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// Interface to handle connecting to the linkedin api and return a list of contacts
    /// </summary>
    public interface ILinkedIn
    {
        /// <summary>
        /// Returns a list of IContacts from linkedin
        /// </summary>
        /// <param name="accessToken">The access token for the logged in linkedin user</param>
        /// <returns></returns>
        List<IContact> GetContactsFromLinkedIn(string accessToken);

        /// <summary>
        /// Get a users avatar from linkedin given there access token
        /// </summary>
        /// <param name="accessToken">LinkedIn id for the person</param>
        /// <returns></returns>
        byte[] FetchUserAvatar(string accessToken);
    }
}
