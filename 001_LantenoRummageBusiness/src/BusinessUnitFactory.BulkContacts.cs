/*
 * Turns a batch of contacts into tag, image and tag-collection records. Each contact is handed,
 * with seven concurrent dictionaries, to InnerLoopForBulkContactLoad, one at a time or in
 * parallel. One unit of work then walks the first-name, second-name, picture and full-name
 * dictionaries in turn: it reuses stored records whose hash matches a dictionary key, creates the
 * rest, and commits after each stage. A last stage builds one tag collection per entry of
 * connectedContacts and links it to the tags and image resolved earlier. That dictionary is then
 * returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Other;
using Lanteno.Rummage.Interfaces.Repository;
using Enums = Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Utils.LoggingCore;
using System.Threading.Tasks;
using Lanteno.Utils.ProgramDetectors;
using Lanteno.Utils.Data;
using Unity;


namespace Lanteno.Rummage.Business
{
    public partial class BusinessUnitFactory : IBusinessUnitFactory
    {
        /// <summary>
        /// The returned dictionary is keyed by the same string used as the tag collection name;
        /// each value pairs image bytes and an image record with a list of text and tag pairs, and
        /// the final stage tolerates a null image pair, a null list or a null tag.
        /// </summary>
        public ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>> BulkAddIContactsToTagsWithAssociatedRecords(IEnumerable<IContact> people)
        {
            // Settings are resolved from the container on each call rather than held in a field.
            var parallelSettings = container.Resolve<IParallelForEachSettings>();
            // Concurrent dictionaries are used because the loop below may run
            // InnerLoopForBulkContactLoad on several threads at once; every later stage reads them
            // on this thread only.
            var firstNames = new ConcurrentDictionary<string, Pair<string, ITagText>>();
            var secondNames = new ConcurrentDictionary<string, Pair<string, ITagText>>();
            var fullNames = new ConcurrentDictionary<string, Pair<string, ITagText>>();
            var mobileNumbers = new ConcurrentDictionary<string, Pair<string, ITagText>>();
            var emailAddresses = new ConcurrentDictionary<string, Pair<string, ITagText>>();
            var pictures = new ConcurrentDictionary<string, Pair<Byte[], IAssociatedImage>>();
            var connectedContacts = new ConcurrentDictionary<string, Pair<Pair<byte[], IAssociatedImage>, List<Pair<string, ITagText>>>>();

            // Zero selects a plain sequential loop; any other value becomes
            // ParallelOptions.MaxDegreeOfParallelism, where for example 4 lets up to four contacts
            // be processed at once and -1 removes the limit.
            if (parallelSettings.MaxDegreesOfParallism == 0)
            {
                foreach (IContact person in people)
                {
                    InnerLoopForBulkContactLoad(firstNames, secondNames, fullNames, connectedContacts, mobileNumbers, emailAddresses, pictures, person);
                }
            }
            else
            {
                Parallel.ForEach(people, new ParallelOptions { MaxDegreeOfParallelism = parallelSettings.MaxDegreesOfParallism }, person =>
                {
                    InnerLoopForBulkContactLoad(firstNames, secondNames, fullNames, connectedContacts, mobileNumbers, emailAddresses, pictures, person);
                });
            }

            // Declared outside the try so the finally block can dispose whatever unit of work
            // exists, even when creating it or any later stage throws.
            IUnitOfWork unitOfWork = null;
            try
            {
                unitOfWork = repository.GetNewUnitOfWork();
                // The unit of work is passed by reference, so this helper and the tag-type helpers
                // below may replace it, and every later step uses the variable as they leave it.
                // The Contacts master tag becomes the parent of every text tag created here.
                var parentTag = GetHardCodedMasterTagAddIfMissing(ref unitOfWork, Enums.RummageHardCodedMasterTags.Contacts);

                var contactsTagType = GetHardCodedTagTypeAddIfMissing(ref unitOfWork, Enums.RummageHardCodedTagTypes.Contact_First_Name);
                // Hashes of existing tags of this type are copied into a list once, so the
                // membership test for each dictionary key needs no query of its own.
                var firstNameTags = repository.GetIQuerableListOfRecordsFilteredByType<IBaseTag>(unitOfWork, contactsTagType);
                var existingFirstNameHashCodes = firstNameTags.Select(Y => Y.HashOfTagData).ToList();
                foreach (var firstName in firstNames)
                {
                    if (existingFirstNameHashCodes.Contains(firstName.Key))
                    {
                        // A match reuses the stored tag, loaded through the unit of work by its
                        // Oid; if two stored tags shared the hash, SingleOrDefault would throw
                        // InvalidOperationException and the method would fail before this stage
                        // commits.
                        firstName.Value.Second = unitOfWork.GetObjectByKey<ITagText>(firstNameTags.Where(x => x.HashOfTagData == firstName.Key).SingleOrDefault().Oid);
                    }
                    else if (VerifyTextIsSuitableForTag(firstName.Value.First))
                    {
                        // Only text that VerifyTextIsSuitableForTag accepts gets a new tag; a
                        // rejected name keeps whatever Second value it already had, and the final
                        // stage skips pairs whose tag is null.
                        firstName.Value.Second = repository.CreateRecord<ITagText>(unitOfWork);
                        firstName.Value.Second.ITypeOfTag = contactsTagType;
                        firstName.Value.Second.IncludeTagInTxtContentSearches = true;
                        firstName.Value.Second.IParentTag = parentTag;
                        firstName.Value.Second.TagData = firstName.Value.First;
                        firstName.Value.Second.IsPrimaryTag = false;
                        firstName.Value.Second.RummageHardCodedMasterTagType = Enums.RummageHardCodedMasterTags.Contacts;
                        firstName.Value.Second.Save();
                    }
                }

                // Committing per stage means tags created here stay saved even if a later stage
                // throws; the finally block only disposes the unit of work.
                unitOfWork.CommitChanges();

                // Second names repeat the first-name steps with the Contact_Second_Name tag type
                // and the same Contacts parent.
                var contactsLastName = GetHardCodedTagTypeAddIfMissing(ref unitOfWork, Enums.RummageHardCodedTagTypes.Contact_Second_Name);
                var lastNameTags = repository.GetIQuerableListOfRecordsFilteredByType<IBaseTag>(unitOfWork, contactsLastName);
                var existingLastNameHashCodes = lastNameTags.Select(Y => Y.HashOfTagData).ToList();
                foreach (var lastName in secondNames)
                {
                    if (existingLastNameHashCodes.Contains(lastName.Key))
                    {
                        lastName.Value.Second = unitOfWork.GetObjectByKey<ITagText>(lastNameTags.Where(x => x.HashOfTagData == lastName.Key).SingleOrDefault().Oid);
                    }
                    else if (VerifyTextIsSuitableForTag(lastName.Value.First))
                    {
                        lastName.Value.Second = repository.CreateRecord<ITagText>(unitOfWork);
                        lastName.Value.Second.ITypeOfTag = contactsLastName;
                        lastName.Value.Second.IncludeTagInTxtContentSearches = true;
                        lastName.Value.Second.IParentTag = parentTag;
                        lastName.Value.Second.TagData = lastName.Value.First;
                        lastName.Value.Second.IsPrimaryTag = false;
                        lastName.Value.Second.RummageHardCodedMasterTagType = Enums.RummageHardCodedMasterTags.Contacts;
                        lastName.Value.Second.Save();
                    }
                }

                unitOfWork.CommitChanges();

                // Pictures are matched on ImageHash rather than a tag type, and every unmatched
                // picture is stored with no suitability check, its dictionary key becoming the
                // stored hash.
                var existingPictureHashCodes = repository.GetIQuerableListOfRecords<IAssociatedImage>(unitOfWork).Select(Y => Y.ImageHash).ToList();

                foreach (var pic in pictures)
                {
                    if (existingPictureHashCodes.Contains(pic.Key))
                    {
                        // Here the matching image record is taken straight from the query rather
                        // than reloaded by Oid.
                        pic.Value.Second = repository.GetIQuerableListOfRecords<IAssociatedImage>(unitOfWork).Where(x => x.ImageHash == pic.Key).SingleOrDefault();
                    }
                    else
                    {
                        pic.Value.Second = repository.CreateRecord<IAssociatedImage>(unitOfWork);
                        pic.Value.Second.ImageHash = pic.Key;
                        pic.Value.Second.Image = pic.Value.First;
                        pic.Value.Second.Save();
                    }
                }

                unitOfWork.CommitChanges();

                // Full names are stored as tags of the EmailTokenCollection type; the final stage
                // uses this same type to decide which tags receive the contact's image.
                var mobileEmailTokenCollectionType = GetHardCodedTagTypeAddIfMissing(ref unitOfWork, Enums.RummageHardCodedTagTypes.EmailTokenCollection);
                var mobileEmailTags = repository.GetIQuerableListOfRecordsFilteredByType<IBaseTag>(unitOfWork, mobileEmailTokenCollectionType);
                var existingmobileEmailTokenCollectionTagHashCodes = mobileEmailTags.Select(Y => Y.HashOfTagData).ToList();
                foreach (var fullName in fullNames)
                {
                    if (existingmobileEmailTokenCollectionTagHashCodes.Contains(fullName.Key))
                    {
                        fullName.Value.Second = unitOfWork.GetObjectByKey<ITagText>(mobileEmailTags.Where(x => x.HashOfTagData == fullName.Key).SingleOrDefault().Oid);
                    }
                    else if (VerifyTextIsSuitableForTag(fullName.Value.First))
                    {
                        fullName.Value.Second = repository.CreateRecord<ITagText>(unitOfWork);
                        fullName.Value.Second.ITypeOfTag = mobileEmailTokenCollectionType;
                        fullName.Value.Second.IncludeTagInTxtContentSearches = true;
                        fullName.Value.Second.IParentTag = parentTag;
                        fullName.Value.Second.TagData = fullName.Value.First;
                        fullName.Value.Second.IsPrimaryTag = false;
                        fullName.Value.Second.RummageHardCodedMasterTagType = Enums.RummageHardCodedMasterTags.Contacts;
                        fullName.Value.Second.Save();
                    }
                }

                unitOfWork.CommitChanges();

                //Create One tag collection per person
                var existingTagCollectionNames = repository.GetIQuerableListOfRecords<ITagCollectionHeader>(unitOfWork).Select(Y => Y.Name).ToList();
                // One collection header is created per connectedContacts entry, named by its key.
                foreach (var person in connectedContacts)
                {
                    // Names are checked against the list read before the loop, so a contact whose
                    // collection already exists is skipped entirely: no header, members or image
                    // links are added, and a repeated import does not duplicate collections.
                    if (!existingTagCollectionNames.Contains(person.Key))
                    {
                        var collectionHeader = repository.CreateRecord<ITagCollectionHeader>(unitOfWork);
                        collectionHeader.Name = person.Key;
                        if (person.Value.First != null)
                        {
                            collectionHeader.ITagCollectionImage = person.Value.First.Second;
                        }
                        collectionHeader.Save();

                        // A null tag list leaves the new header with no members.
                        if (person.Value.Second != null)
                        {
                            foreach (Pair<string, ITagText> fullName in person.Value.Second.Where(t => t.Second != null))
                            {
                                // Only tags of the EmailTokenCollection type get the contact's
                                // image; other tags are added as members without one.
                                if ((person.Value.First != null) && (fullName.Second != null) && (fullName.Second.ITypeOfTag == mobileEmailTokenCollectionType))
                                {
                                    fullName.Second.ITagImage = person.Value.First.Second;
                                }
                                // Each non-null tag becomes a member record linking it to this
                                // header, so a contact with first-name, second-name and full-name
                                // tags resolved gets three members.
                                var newMemberRecord = repository.CreateRecord<ITagCollectionMember>(unitOfWork);
                                newMemberRecord.ITagCollectionHeader = collectionHeader;
                                newMemberRecord.ITag = fullName.Second;
                                newMemberRecord.Save();
                            }
                        }
                    }
                }
                // Headers, members and image links are saved in one last commit; a failure before
                // it leaves the earlier stages' tags and images saved without their collections.
                unitOfWork.CommitChanges();
            }
            finally
            {
                // Disposal runs on success and on failure, and the variable is cleared afterwards.
                if (unitOfWork != null)
                {
                    unitOfWork.Dispose();
                    unitOfWork = null;
                }
            }
            // The dictionary is returned after disposal, so any records its pairs refer to belong
            // to a unit of work that has already been disposed.
            return connectedContacts;
        }


    }
}
