/*
 * Stores one contact's details as plain settable properties behind IContact, with no validation or
 * derivation; FullName is kept apart from FirstName and LastName, and nothing here keeps them in
 * step.
 */
namespace Lanteno.Utils.LinkedIn
{
    using Interfaces.Interfaces3rdParty;

    public class LinkedInContact : IContact
    {
        public string ContactUniqueKey { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string MobileTelephoneNumber { get; set; }

        public string BusinessTelephoneNumber { get; set; }

        public string MailingAddressPostalCode { get; set; }

        public string MailingAddressCity { get; set; }

        public bool Single { get; set; }

        public bool Male { get; set; }

        /// <summary>
        /// Keeps the array reference as assigned, so later writes to that array show through here;
        /// null is accepted.
        /// </summary>
        public byte[] Picture { get; set; }

        public string EmailAddress { get; set; }
    }
}
