namespace Lanteno.Utils.Interfaces.Interfaces3rdParty
{
    /// <summary>
    /// This is a contacts object so we can handle contacts from lots of different sources
    /// </summary>
    public interface IContact
    {
        /// <summary>
        /// What is a unique key for this contact, someting we can hash on outlook is entryID in the web is the normal id
        /// </summary>
        string ContactUniqueKey { get; set; }
        /// <summary>
        /// First name
        /// </summary>
        string FirstName { get; set; }
        /// <summary>
        /// Last Name
        /// </summary>
        string LastName { get; set; }
        /// <summary>
        /// Their preferred full name
        /// </summary>
        string FullName { get; set; }
        /// <summary>
        /// What email address should we use for this contact
        /// </summary>
        string EmailAddress { get; set; }
        /// <summary>
        /// What is their mobile number?
        /// </summary>
        string MobileTelephoneNumber { get; set; }
        /// <summary>
        /// What is their business telephone number?
        /// </summary>
        string BusinessTelephoneNumber { get; set; }
        /// <summary>
        /// What is the contacts postal code?
        /// </summary>
        string MailingAddressPostalCode { get; set; }
        /// <summary>
        /// What city do they live in?
        /// </summary>
        string MailingAddressCity { get; set; }
        /// <summary>
        /// Are they single or not?
        /// </summary>
        bool Single { get; set; }
        /// <summary>
        /// Gender true for male false for female
        /// </summary>
        bool Male { get; set; }
        /// <summary>
        /// Contact photo if any
        /// </summary>
        byte[] Picture { get; set; }
    }
}
