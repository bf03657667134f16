using System.Collections.Generic;

namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// Interface for handling access to facebook for all our getting facebook friends needs.
    /// </summary>
    public interface IFacebook
    {
        /// <summary>
        /// Returns a list of Facebook IContacts
        /// </summary>
        /// <param name="accessToken">The facebook access token</param>
        /// <returns></returns>
        List<IContact> GetContactsFromFacebook(string accessToken);

        /// <summary>
        /// Get a users avatar from facebook given there access token
        /// </summary>
        /// <param name="accessToken">Facebook id for the person</param>
        /// <returns></returns>
        byte[] FetchUserAvatar(string accessToken);
    }
}
