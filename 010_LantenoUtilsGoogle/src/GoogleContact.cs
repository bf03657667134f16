/*
 * Holds one contact's details behind the IContact interface. Each property reads and writes its
 * own private field with no validation, conversion or cross-field logic, so values come back
 * exactly as they were set.
 */
using Lanteno.Utils.Interfaces;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Utils.Google
{
    /// <summary>
    /// A new instance starts with every string and Picture null and both flags false until a caller
    /// assigns them.
    /// </summary>
    public class GoogleContact : IContact
   {
        /// <summary>
        /// Stored as given; nothing here checks that the key is non-empty or unique.
        /// </summary>
        private string contactUniqueKey;
        private string firstName;
        private string lastName;
        private string fullName;
        private string mobileTelephoneNumber;
        private string businessTelephoneNumber;
        private string mailingAddressPostalCode;
        private string mailingAddressCity;
        private bool single;
        private bool male;
        private byte[] picture;
        private string emailAddress;

        #region IContact implementation
        public string ContactUniqueKey
        {
            set { contactUniqueKey = value; }
            get {return contactUniqueKey;}
        }
        public string FirstName
        {
            set { firstName = value; }
            get { return firstName; }
        }
        public string LastName
        {
                    set { lastName = value; }
            get { return lastName; }
        }
        /// <summary>
        /// FullName is kept apart from FirstName and LastName, so setting those two does not update
        /// it.
        /// </summary>
        public string FullName
        {
            set { fullName = value; }
            get { return fullName; }
        }
        public string MobileTelephoneNumber
        {
            set { mobileTelephoneNumber = value; }
            get { return mobileTelephoneNumber; }
        }
        public string BusinessTelephoneNumber
        {
              set { businessTelephoneNumber = value; }
            get { return businessTelephoneNumber; }
        }
        public string MailingAddressPostalCode
        {
                  set { mailingAddressPostalCode = value; }
            get { return mailingAddressPostalCode; }
        }
        public string MailingAddressCity
        {
                    set { mailingAddressCity = value; }
            get { return mailingAddressCity; }
        }

        /// <summary>
        /// Single and Male are plain flags, false unless set.
        /// </summary>
        public bool Single
        {
             set { single=value;}
              get { return single; }
        }
        public bool Male
        {
            set { male = value; }
             get { return male; }
        }

        /// <summary>
        /// The setter keeps the array reference it is given and the getter returns that same array,
        /// so later edits to its bytes show through.
        /// </summary>
        public byte[] Picture
        {
            set { picture = value; }
            get { return picture; }
        }

        public string EmailAddress
        {
            set { emailAddress = value; }
            get { return emailAddress; }
        }
        #endregion IContact implementation
    }
}
