using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using Unity;
using System.Linq;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using Lanteno.Utils.TaskControl;

namespace Lanteno.Rummage.Business
{
    public partial class BusinessUnitFactory : IBusinessUnitFactory
    {
        /// <summary>
        /// Like the other add methods, the unit of work here is disposed whether or not the add succeeds.
        /// </summary>
        public bool AddIfMissingFileTagAssociation(IBaseTag tag, IFileLink file)
        {
            try
            {

                using (IUnitOfWork uw = repository.GetNewUnitOfWork())
                {
                    IFileTagAssociation newRecord = null;
                
                    newRecord = repository.CreateRecord<IFileTagAssociation>(uw);
                
                    // The tag and the file are reloaded by Oid into this unit of work, so the link
                    // refers to objects it owns rather than to the caller's instances.
                    newRecord.IAssociatedTag = uw.GetObjectByKey<IBaseTag>(tag.Oid);
                    newRecord.IFileToBeAssociatedWith = uw.GetObjectByKey<IFileLink>(file.Oid);

                    newRecord.Save();
                    uw.CommitChanges();
                }
            }
            catch (Exception e)
            {
                // A duplicate-key failure is recognised by the exception type name rather than by
                // a catch clause. It is treated as "already stored" and returns false, while any
                // other failure is logged and rethrown.
                if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                {
                    LantenoLoggingCore.Log("BusinessIndexAndCapture", "AddIfMissingFileTagAssociation",
                                       "Add Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                    throw;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the tag type was inserted and false when a record with this name
        /// already exists.
        /// </summary>
        public bool GetHardCodedTagTypeAndAddIfMissing(string tagTypeNameFromEnum)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    ITypeTag newRecord = null;

                    newRecord = repository.CreateRecord<ITypeTag>(uw);
                
                    newRecord.TypeName = tagTypeNameFromEnum;
                    newRecord.Description = "Hard Coded Tag Type " + tagTypeNameFromEnum;
                    newRecord.Save();
                    uw.CommitChanges();
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetHardCodedTagTypeAndAddIfMissing",
                                           "Add MasterTag Type Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when a new thumbnail was stored and false when the unique constraint
        /// rejected it as already present.
        /// </summary>
        public bool GetAssociatedThumbBailForFileAddIfMissing(byte[] imageData, string hashOfFile)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    IAssociatedImageFileThumbNail newRecord = null;

                    newRecord = repository.CreateRecord<IAssociatedImageFileThumbNail>(uw);
                
                    newRecord.Image = imageData;
                    newRecord.HashofFile = hashOfFile;
                    newRecord.Save();
                    
                    uw.CommitChanges();
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetAssociatedThumbBailForFileAddIfMissing",
                                           "Add associated Thumbnail Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when a new image was stored and false when the unique constraint rejected
        /// it as already present.
        /// </summary>
        public bool GetAssociatedImageAddIfMissing(byte[] imageData, string pictureHash, string name)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    IAssociatedImage newRecord = null;

                    newRecord = repository.CreateRecord<IAssociatedImage>(uw);
                
                    newRecord.Image = imageData;
                    newRecord.ImageHash = pictureHash;
                    newRecord.ImageName = name;
                    newRecord.Save();
                    
                    uw.CommitChanges();
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetAssociatedImageAddIfMissing",
                                           "Add Associated image Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

       

#if PHONE_CONTACTS
        // Out of the build: this belongs to the phone-contacts version (tags of phone numbers and
        // e-mails, IPhoneNumberTag, DataHash and StringValueToTrim on the tag, IContact with GetKey,
        // Phones, Emails and Picture.PictureBytes), which the rest of this tree does not have.
        /// <summary>
        /// Builds a tag record of type T around the given data; returns false when the constraint
        /// reports that it already exists.
        /// </summary>
        public bool GetTagBaseTagWithDataAddIfMissing<T, U>(string hashofTagData, U tag, string desc, ITypeTag typeOfTag,
                                                            IBaseTag parentTag, IAssociatedImage image,
                                                            bool includeTagInTxtContentSearches, bool primaryTag,
                                                            RummageHardCodedMasterTags primaryTagType) where T : ITagBaseTagWithData<U>
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    T newRecord = default(T);

                    newRecord = repository.CreateRecord<T>(uw);
                    IPhoneNumberTag asPhone = tag as IPhoneNumberTag;

                    
                    newRecord.DataHash = hashofTagData;
                    newRecord.Tag = tag;
                    newRecord.IncludeTagInTxtContentSearches = includeTagInTxtContentSearches;
                    newRecord.Description = desc;
                    newRecord.IsPrimaryTag = primaryTag;
                    newRecord.PrimaryTagType = primaryTagType;
                    // Phone tags are trimmed on their last seven digits so that numbers written
                    // with and without a country prefix can match; all other tags fall back to the
                    // data hash.
                    newRecord.StringValueToTrim = (asPhone != null) ? asPhone.PhoneNumberLast7 : hashofTagData;
                    // The first Save happens before the type and parent are set; both are reloaded
                    // by Oid into this unit of work and attached afterwards, then the record is
                    // saved again.
                    newRecord.Save();
                    if (typeOfTag != null)
                    {
                        var newTypeTag = uw.GetObjectByKey<ITypeTag>(typeOfTag.Oid);

                        newRecord.TagType = newTypeTag;
                    }
                    if (parentTag != null)
                    {
                        var newparentTag = uw.GetObjectByKey<IBaseTag>(parentTag.Oid);

                        newRecord.ParentTag = newparentTag;
                    }
                    // The second save goes through the ITagBaseTagWithData<ITag> view when the
                    // cast succeeds; both branches reach Save.
                    ITagBaseTagWithData<ITag> asBaseObj = newRecord as ITagBaseTagWithData<ITag>;
                    if (asBaseObj != null)
                    {
                        asBaseObj.Save();
                    }
                    else
                    {
                        newRecord.Save();
                    }
                    uw.CommitChanges();
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetTagBaseTagWithDataAddIfMissing",
                                           "Add TAG Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }
#endif

        /// <summary>
        /// Records a file found in an import batch as a new temporary entry, not yet completed and
        /// with no NTFS link.
        /// </summary>
        public bool GetAssociatedFileForImportAddIfMissing(string fileNameWithPath, string fullFileNameForCompare, DateTime batchStartDateTime)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    IFileImport newRecord = null;

                    newRecord = repository.CreateRecord<IFileImport>(uw);
                    // FileInfo reads the disk, so the file must still exist when this runs,
                    // otherwise reading Length throws and the exception is logged and rethrown.
                    FileInfo fi = new FileInfo(fileNameWithPath);
                    newRecord.FileNameForImport = Path.GetFileNameWithoutExtension(fileNameWithPath);
                    newRecord.FilePathForImport = fi.DirectoryName;
                    newRecord.FileExtensionForImport = fi.Extension;
                    // The comparison name is stored in upper case so that uniqueness ignores case.
                    newRecord.FullFileNameForImport = fullFileNameForCompare.ToUpper();
                    newRecord.FileSize = fi.Length;
                    newRecord.LastModifiedDateOfFile = fi.LastWriteTimeUtc;
                    newRecord.CreatedDateOfFile = fi.CreationTimeUtc;
                    newRecord.BatchStartDateTime = batchStartDateTime;
                    newRecord.FileChangeState = EnumFileChangeState.NEW_TMP_FILE;
                    newRecord.IsCompleted = false;
                    newRecord.IsDeletedLANTENO = false;
                    newRecord.CreatedNTFSLink = false;
                    newRecord.Save();
                    uw.CommitChanges();

                    if (StatusManager != null)
                    {
                        // The totals are raised after the commit, so a duplicate rejected at
                        // commit is not counted.
                        StatusManager.IncrementAllTotalsWithNewFile();
                    }
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetAssociatedFileForImportAddIfMissing",
                                           "Add tmpFile Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The name parts come from the original path, while size and dates are read from the temp
        /// file, which must exist when this runs.
        /// </summary>
        public bool GetAssociatedFileAddIfMissing(string fileNameWithPath, string tempFile, string fileHash, string NTFSLinkFullNameAndPath)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    IFileLink newRecord = null;
                    
                    newRecord = repository.CreateRecord<IFileLink>(uw);
                    newRecord.OriginalFileLocation = Path.GetDirectoryName(fileNameWithPath);
                    newRecord.OriginalName = Path.GetFileNameWithoutExtension(fileNameWithPath);
                    newRecord.OriginalExtension = Path.GetExtension(fileNameWithPath);
                    // The path is stored as passed in, so the caller must upper-case it for this
                    // field to hold what its name says.
                    newRecord.FileFullPathAndNameInUCase = fileNameWithPath;
                    
                    newRecord.FileHash = fileHash;//Cache that File Hash
                    newRecord.NTFSLinkFullNameAndPath = NTFSLinkFullNameAndPath;
                    FileInfo fi = new FileInfo(tempFile);
                    
                    newRecord.FileSize = fi.Length;
                    newRecord.FileLastModifiedDate = fi.LastWriteTimeUtc;

                    newRecord.FileCreatedDate = fi.CreationTimeUtc;
                    newRecord.Save();

                    uw.CommitChanges();
                }
                catch (Exception e)
                {
                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetAssociatedFileAddIfMissing",
                                           "Add associated file Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when a collection header with this name already exists.
        /// </summary>
        public bool GetTagCOllectionHeaderAddIfMissing(string uniqueName, string desc)
        {
            using (IUnitOfWork uw = repository.GetNewUnitOfWork())
            {

                try
                {
                    ITagCollectionHeader newRecord = null;

                    newRecord = repository.CreateRecord<ITagCollectionHeader>(uw);
                    newRecord.Name = uniqueName;
                    newRecord.Description = desc;
                    newRecord.Save();
                    

                    uw.CommitChanges();
                }
                catch (Exception e)
                {

                    if (!e.GetType().FullName.Contains("ConstraintViolationException"))
                    {
                        LantenoLoggingCore.Log("BusinessUnitFactory", "GetTagCOllectionHeaderAddIfMissing",
                                           "Add collection Header Record Failed with following Exception " + e.Message, TRACE_CATEGORY.CATASTROPHIC);
                        throw;
                    }
                    return false;
                }
            }
            return true;
        }

#if PHONE_CONTACTS
        // Out of the build: the phone-contacts version, as above.
        public void BULK_AddNewConnectedAndPhoneContacts(ConcurrentDictionary<string, Pair<string, ITagText>> firstNames, ConcurrentDictionary<string, Pair<string, ITagText>> secondNames, ConcurrentDictionary<string, Pair<string, ITagText>> fullNames, ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>> connectedContacts, ConcurrentDictionary<string, Pair<string, ITagText>> mobileNumbers, ConcurrentDictionary<string, Pair<string, ITagText>> emailAddresses, ConcurrentDictionary<string, Pair<byte[], IAssociatedImage>> pictures)
        {
            IEnumerable<IContact> all = contactLookupFactory.GetAllContacts();

            // Parallel.ForEach gathers any failure into an AggregateException, and contacts
            // already processed keep their entries in the dictionaries.
            Parallel.ForEach(
                all,
                x =>
                BusinessUnitFactory.InnerLoopForBulkContactLoad(firstNames, secondNames, fullNames, connectedContacts, mobileNumbers,
                                                  emailAddresses, pictures, x));
        }

        private static void InnerLoopForBulkContactLoad(ConcurrentDictionary<string, Pair<string, ITagText>> firstNames, ConcurrentDictionary<string, Pair<string, ITagText>> secondNames,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> fullNames, ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>> connectedContacts,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> mobileNumbers, ConcurrentDictionary<string, Pair<string, ITagText>> emailAddresses,
                                                        ConcurrentDictionary<string, Pair<byte[], IAssociatedImage>> pictures, IContact x)
        {
            string keyPic = null;
            // A contact with no picture, or one of zero bytes, gets no picture key and adds
            // nothing to the picture lookup.
            if (x.Picture != null && x.Picture.PictureBytes != null && x.Picture.PictureBytes.Length > 0)
            {
                MD5 md5 = new MD5();
                keyPic = md5.GenerateMd5Hash(x.Picture.PictureBytes);
                // The ContainsKey check only skips building a Pair in the common case; two threads
                // can both pass it, and TryAdd then keeps the first and drops the second without
                // error.
                if (!pictures.ContainsKey(keyPic))
                {
                    pictures.TryAdd(keyPic,
                                    new Pair<byte[], IAssociatedImage>(x.Picture.PictureBytes,
                                                                       new AssociatedImage
                                                                           {ImageName = x.FullName}));
                    
                }
            }
            // Name keys are upper-cased so that "anna" and "Anna" land on one entry, while the tag
            // keeps the original casing for display.
            if (x.FirstName != null)
                firstNames.TryAdd(x.FirstName.ToUpper(),
                                  new Pair<string, ITagText>(x.GetKey(), new FirstNamePhoneTag {TagText = x.FirstName}));
            if (x.LastName != null)
                secondNames.TryAdd(x.LastName.ToUpper(),
                                   new Pair<string, ITagText>(x.GetKey(), new LastNamePhoneTag {TagText = x.LastName}));
            if (x.FullName != null)
                fullNames.TryAdd(x.FullName.ToUpper(),
                                 new Pair<string, ITagText>(x.GetKey(), new FullNamePhoneTag {TagText = x.FullName}));

            // If two contacts share a key, TryAdd keeps only the first entry, and the phones and
            // e-mails of both are then appended to that one list below.
            connectedContacts.TryAdd(x.GetKey(),
                                     new Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>(
                                         new Pair<byte[], IAssociatedImage>(x.Picture != null ? x.Picture.PictureBytes : null,
                                                                            new AssociatedImage
                                                                                {ImageName = x.FullName}),
                                         new List<Pair<string, ITagText>>()));
            if (x.Phones != null)
                foreach (IPhone eCell in x.Phones.Where(p => p.P_Type == "cell"))
                {
                    DTO_Phone_Value.MobileNumber cell = BusinessStringIndexAndCaptureTasks.PhoneNumberSimple(eCell);
                    // The list inside the shared entry is a plain List, which contacts of the same key
                    // on other threads add to as well, so each add holds the list's lock.
                    lock (connectedContacts[x.GetKey()].Second)
                        connectedContacts[x.GetKey()].Second.Add(
                            new Pair<string, ITagText>(cell.GetKey(), new MobilePhoneTag {TagText = cell.PhoneFullKey}));
                    mobileNumbers.TryAdd(cell.GetKey(), new Pair<string, ITagText>(cell.GetKey(),
                                                                                   cell.

                                                                                       GetTagAssociatedWithMobileNumber()));
                }
            if (x.Emails != null)
                foreach (IEmail eEmail in x.Emails)
                {
                    // Unlike the name fields, Address is used without a null check, so an e-mail
                    // with no address throws here and the exception surfaces from
                    // Parallel.ForEach.
                    lock (connectedContacts[x.GetKey()].Second)
                        connectedContacts[x.GetKey()].Second.Add(
                            new Pair<string, ITagText>(eEmail.Address.ToUpper(),
                                                       new EmailAddressTag {TagText = eEmail.Address}));
                    emailAddresses.TryAdd(eEmail.Address.ToUpper(),
                                          new Pair<string, ITagText>(eEmail.Address.ToUpper(),
                                                                     new EmailAddressTag {TagText = eEmail.Address}));
                }
        }
#endif
    }
}
