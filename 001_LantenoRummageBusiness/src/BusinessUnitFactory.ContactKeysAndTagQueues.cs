using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
namespace Lanteno.Rummage.Business {

    public partial class BusinessUnitFactory : IBusinessUnitFactory {

        /// <summary>
        /// Updating goes through the same path as adding, so an update creates entries in the same
        /// way as a fresh import.
        /// </summary>
        public ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>> BulkUpdateIContactsToTagsWithAssociatedRecords(IEnumerable<IContact> people) {
            return BulkAddIContactsToTagsWithAssociatedRecords(people);
        }

        private static void InnerLoopForBulkContactLoad(ConcurrentDictionary<string, Pair<string, ITagText>> firstNames,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> secondNames,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> fullNames,
                                                        ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>> connectedContacts,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> mobileNumbers,
                                                        ConcurrentDictionary<string, Pair<string, ITagText>> emailAddresses,
                                                        ConcurrentDictionary<string, Pair<byte[], IAssociatedImage>> pictures, IContact contact
                                                        ) {
            bool haveFoundFullName = false;
            List<Pair<string, ITagText>> tags = new List<Pair<string, ITagText>>();
            Pair<string, ITagText> pair = null;
            // Names are keyed upper-cased and trimmed, so "ann lee " and "ANN LEE" share one tag.
            // A full name already in the dictionary adds that existing entry to this contact and
            // marks the full name as found.
            if (!string.IsNullOrWhiteSpace(contact.FullName)) {
                pair = new Pair<string, ITagText>(contact.FullName, null);
                if (!fullNames.TryAdd(contact.FullName.ToUpper().Trim(), pair)) {
                    tags.Add(fullNames[contact.FullName.ToUpper().Trim()]);
                    haveFoundFullName = true;
                } else {
                    tags.Add(pair);
                }
            }
            // First names follow the same rule as full names: the first contact to bring a value
            // owns the new pair, and later contacts with that value share it.
            if (!string.IsNullOrWhiteSpace(contact.FirstName)) {
                pair = new Pair<string, ITagText>(contact.FirstName, null);
                if (firstNames.TryAdd(contact.FirstName.ToUpper().Trim(), pair)) {
                    tags.Add(pair);
                } else {
                    tags.Add(firstNames[contact.FirstName.ToUpper().Trim()]);
                }
            }
            if (!string.IsNullOrWhiteSpace(contact.LastName)) {
                pair = new Pair<string, ITagText>(contact.LastName, null);
                if (secondNames.TryAdd(contact.LastName.ToUpper().Trim(), pair)) {
                    tags.Add(pair);
                } else {
                    tags.Add(secondNames[contact.LastName.ToUpper().Trim()]);
                }
            }
            if (!string.IsNullOrWhiteSpace(contact.MobileTelephoneNumber)) {
                pair = new Pair<string, ITagText>(contact.MobileTelephoneNumber, null);
                if (mobileNumbers.TryAdd(contact.MobileTelephoneNumber.ToUpper().Trim(), pair)) {
                    tags.Add(pair);
                } else {
                    tags.Add(mobileNumbers[contact.MobileTelephoneNumber.ToUpper().Trim()]);
                }
            }
            if (!string.IsNullOrWhiteSpace(contact.EmailAddress)) {
                pair = new Pair<string, ITagText>(contact.EmailAddress, null);
                if (emailAddresses.TryAdd(contact.EmailAddress.ToUpper().Trim(), pair)) {
                    tags.Add(pair);
                } else {
                    tags.Add(emailAddresses[contact.EmailAddress.ToUpper().Trim()]);
                }
            }
            Pair<byte[], IAssociatedImage> associatedImagePair = null;
            // Pictures are de-duplicated by content hash. Every contact with the image refers to
            // the one pair stored for it.
            if (contact.Picture != null) {
                string pictureHash = Hashing.Hash(contact.Picture);

                if (!pictures.ContainsKey(pictureHash)) {
                    associatedImagePair = new Pair<byte[], IAssociatedImage>(contact.Picture, null);
                    pictures.TryAdd(pictureHash, associatedImagePair);
                }
                associatedImagePair = pictures[pictureHash];
            }
            // The full name is the key into connectedContacts. When it is blank, or another
            // contact brought the same full name first, a number is appended to keep it apart from
            // the existing key. The number counts on past keys already taken, so every contact
            // keeps an entry, and loading the same contacts again gives the same keys.
            string key = contact.FullName;
            int keyNumber = 1;
            if (haveFoundFullName || string.IsNullOrWhiteSpace(key)) {
                key = key + "_" + keyNumber;
            }

            Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>> pairToAdd = new Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>(associatedImagePair, tags);

            while (!connectedContacts.TryAdd(key, pairToAdd)) {
                key = contact.FullName + "_" + ++keyNumber;
            }
        }


        /// <summary>
        /// Note when using dates to find thenext set of results to process and then updateting the record 
        /// its reccomneded to use iterative set and the sql 'order by' clause. Otherwise if a program
        /// accesses and then updates records in a 'soft not strictly defined order' then some records may be missed.
        /// 
        /// The batch time is stored as UTC (DateTime.UtcNow), and SQL server 2008 does not store datetime with its attached timezone,
        /// so the value read is marked UTC, not converted from local time.
        /// </summary>
        /// <param name="uow"></param>
        /// <param name="batchDateTime"></param>
        /// <returns></returns>
        public IQueryable<IFileImport> FilesNeedingRelatedTagsCreating(ref IUnitOfWork uow, ref DateTime batchDateTime) {

            #region get min backloghandler batchdatetime

            // The earliest unfinished batch is always processed first. The final query then
            // selects only that batch's rows, so each call works through one batch at a time.
            object result = uow.ExecuteScalar("Select min(BatchStartDateTime) from FileImport where IsDeletedLANTENO = 0 and IsCompleted = 0 and CreatedRequiredSupportingRecords is null and FileChangeState != 3");
            #endregion
            if (result != null) {
                // When no row matches, min() yields DBNull rather than null, so its string form
                // fails to parse and the method returns null instead of a query. A DateTime is
                // taken whole, as its string form drops the fractions of a second.
                if (result is DateTime || DateTime.TryParse(result.ToString(), out batchDateTime)) {
                    batchDateTime = DateTime.SpecifyKind(result is DateTime ? (DateTime)result : batchDateTime, DateTimeKind.Utc);
                    // A ref parameter cannot be captured by a lambda, so the value is copied into
                    // a local before it is used in the Where expression.
                    DateTime bdate = batchDateTime;
                    return repository.GetIQuerableListOfRecords<IFileImport>(uow)
                              .Where(t => t.CreatedRequiredSupportingRecords == null && !(bool)t.IsCompleted
                                  && t.FileChangeState != EnumFileChangeState.ThumbNailCreated
                                  && !(bool)t.IsDeletedLANTENO
                                  && t.BatchStartDateTime == bdate);
                }
            }
            return null;

        }
        public IQueryable<IFileImport> FilesNeedingThumbNailsCreating(ref IUnitOfWork uow) {


            IQueryable<IFileImport> query = repository.GetIQuerableListOfRecords<IFileImport>(uow);
            // Thumbnails are only due once tag searching and supporting records are done, the file
            // has a link, and no thumbnail has been connected yet.
            query = query.Where(t => t.IFileLink != null
                                        && t.DoneBasicSearchForTags == true
                                        && t.CreatedRequiredSupportingRecords == true
                                        && t.CreatedAndConnectedThumbnail == null
                                        && t.FileChangeState != EnumFileChangeState.ThumbNailCreated
                                        && !(bool)t.IsCompleted
                                        && !(bool)t.IsDeletedLANTENO);

            // The newest files by modification date come first, capped at 500 per call to bound
            // the batch size.
            return query.OrderByDescending(x => x.LastModifiedDateOfFile).Take(500);
        }
    }
}
