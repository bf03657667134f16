/*
 * Holds one Facebook friend as an IContact, with each field a plain settable property that
 * FacebookUtils fills from the friend's Graph data.
 */
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Utils.Facebook
{
    /// <summary>
    /// The Facebook friend contact
    /// </summary>
    public class FacebookContact : IContact
    {
        // REQUIRED:
        public string ContactUniqueKey { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Not computed here; FacebookUtils joins first and last name with a space, so a missing
        /// last name gives "Ann ".
        /// </summary>
        public string FullName { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string MailingAddressPostalCode { get; set; }
        public string MailingAddressCity { get; set; }
        public bool Single { get; set; }

        // RELATED TO FB:
        public bool Male { get; set; }
        /// <summary>
        /// Raw image bytes from the Graph picture address; stays null if the download fails.
        /// </summary>
        public byte[] Picture { get; set; }

        public string EmailAddress { get; set; }
    }
}
