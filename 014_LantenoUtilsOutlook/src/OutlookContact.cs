/*
 * Holds one contact's data as plain settable properties that satisfy IContact, with no validation,
 * so strings and the picture stay null and both flags false until a caller sets them.
 */
using System;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Utils.Outlook
{
    public class OutlookContact : IContact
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
        /// The auto-property stores the caller's array reference, so later edits to that array show
        /// through here.
        /// </summary>
        public byte[] Picture { get; set; }
        public string EmailAddress { get; set; }
    }
}
