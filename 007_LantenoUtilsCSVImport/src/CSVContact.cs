/*
 * Holds one contact's details as plain auto-properties implementing IContact, with no checks or
 * logic, so any value, null included, is kept as given.
 */
using System;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Utils.CSVImport
{
    public class CSVContact : Interfaces.Interfaces3rdParty.IContact
    {
        public string ContactUniqueKey { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string MobileTelephoneNumber { get; set; }

        public string BusinessTelephoneNumber { get; set; }

        public string MailingAddressPostalCode { get; set; }

        public string MailingAddressCity { get; set; }

        /// <summary>
        /// Defaults to false, so unset reads like an explicit false.
        /// </summary>
        public bool Single { get; set; }

        public bool Male { get; set; }

        /// <summary>
        /// Keeps the array reference itself, so the caller's later edits show here.
        /// </summary>
        public byte[] Picture { get; set; }

        public string EmailAddress { get; set; }
    }
}
