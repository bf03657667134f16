/*
 * Supplies the import pipeline with a batch query for hashed import records that still need links.
 * It also creates the fixed master tags and the relative-date children under the Date master, and
 * builds per-extension tags along with their group tags. Extension tags hang under the
 * FileExtensionType master and take one of three tag types, chosen by matching the extension
 * against lists. Each extension also gets one extra tag for every group whose array lists it,
 * taken from a lazily built group table. Two status methods count unfinished FileImport rows with
 * SQL run through the unit of work, one as readable text and one as a single sum. Every method
 * works inside the caller's unit of work, which is passed by ref down to each helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.Enums;
using System.Data.Common;
using Unity;
using Unity.Resolution;
using System.IO;
using Lanteno.Utils.Interfaces.Other;
namespace Lanteno.Rummage.Business
{
    public partial class BusinessUnitFactory : IBusinessUnitFactory
    {
        #region Existing FileImport Tables

        public IQueryable<IFileImport> FilesNeedingFileLinkRecordAddingOrUpdating(ref IUnitOfWork uow)
        {
            // A hashed record missing its NTFS link or its file link is returned only while it is
            // not completed, not deleted and not in change state 3; a changed file (state 2) has
            // its existing link brought up to date. A file whose path still waits for its deleted
            // file's record (state 3) to be dealt with is left for after it, so the delete stage
            // never removes the link this stage has just taken over.
            List<string> pathsBeingDeleted = repository.GetIQuerableListOfRecords<IFileImport>(uow)
                .Where(d => (int)d.FileChangeState == (int)EnumFileChangeState.NeedsReplaced && d.IsCompleted == false && d.IsDeletedLANTENO == false).Select(d => d.FullFileNameForImport).ToList();
            // Records with the most recent last-modified date come first, and at most 500 come
            // back per call, so a larger backlog needs repeated calls.
            return
                 repository.GetIQuerableListOfRecords<IFileImport>(uow).
                    Where(t =>  ( t.HashOfFile!=null)&&(((t.CreatedNTFSLink == null || t.CreatedNTFSLink == false) || (t.DoneFileLink ==null || t.DoneFileLink==false)) &&(t.IsCompleted==false) &&(t.IsDeletedLANTENO==false) && (int)t.FileChangeState != (int)EnumFileChangeState.NeedsReplaced) && !pathsBeingDeleted.Contains(t.FullFileNameForImport))
                        .OrderByDescending(x => x.LastModifiedDateOfFile)
                        .Take<IFileImport>(500);
        }
      

        #endregion

        #region Existing Hard Coded Master Tags and Child Tags

        /// <summary>
        /// Fetches or adds each of the four fixed master tags in turn. The Date master is not among
        /// them; SetupDynamicData handles it because it also needs child tags.
        /// </summary>
        public void CreateHardCodedMasterTags(ref IUnitOfWork uow)
        {
           GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.Locations);
           GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.FileExtensionType);
           GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.YearType);
           GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.Labels);

        }

        /// <summary>
        /// The Date master is fetched or added first, so it always exists before
        /// CreateDynamicDateTags attaches children to it.
        /// </summary>
        public void SetupDynamicData(ref IUnitOfWork uow)
        {
            //Set up Dynamic Tags like Date/Year
            IBaseTag MasterDateTag =  GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.Date);
            CreateDynamicDateTags(MasterDateTag);
        }

        /// <summary>
        /// Attaches fourteen relative-date child tags, in past and future pairs, only when the Date
        /// master has no dynamic children yet. A master that holds even one child gets nothing, so
        /// a partly filled list is not topped up.
        /// </summary>
        private void CreateDynamicDateTags(IBaseTag masterDate)
        {
            //If we haven't done this before - do it - checking if we've done it before was a solid 2% overhead as the files real tags were not indexed and the query exectuting was SLOW!
                        


                    if (masterDate.DynamicChildTags.Count <= 0)
                    {
                        // Each child is resolved from the Unity container with overrides matched
                        // by constructor parameter name. The child's constructor must therefore
                        // keep parameters named type and parent, or the overrides will not apply.
                        ITagHardCodedDateGroup dateGroup = null;

                        //Yesterday
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.Yesterday), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Tomorrow
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.Tomorrow), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //5 Years Ago
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.FiveYearsAgo), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //5 Years Time
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.FiveYearsFromNow), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //1 Year Ago
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.OneYearAgo), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //1 Year Time
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.OneYearFromNow), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //10 Years Ago
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.TenYearsAgo), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //10 Years Time
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.TenYearsFromNow), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Last week
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.LastWeek), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Next week
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.NextWeek), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Last month
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.LastMonth), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Next month
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.NextMonth), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //Two hours ago
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.TwoHoursAgo), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                        //In Two hours
                        dateGroup = container.Resolve<ITagHardCodedDateGroup>(new ParameterOverride("type", DateTimeSpecialEnum.InTwoHours), new ParameterOverride("parent", masterDate));
                        masterDate.DynamicChildTags.Add(dateGroup);
                    }

        }


        //Public Interface
        //Rummage
        public ITagText AddFileExtTagGroupIfMissing(ref IUnitOfWork uow, string extension, string fullPathandNameOfFile)
        {
            return null;
        }

        /// <summary>
        /// Provides a quick lookup container to return back a list of groups
        /// </summary>
        private Dictionary<string, string[]> FileGroupingExtensions
        {
            get
            {
                // Built on the first read and cached in the field, so later reads reuse the same
                // dictionary. Dictionary.Add would throw if two group names were ever the same.
                if (fileGroupingExtensions == null)
                {
                    fileGroupingExtensions = new Dictionary<string, string[]>();
                    // Each group name maps to an extension array. An extension may sit in several
                    // arrays, and AddFileExtTagsIfMissing then adds a tag for every such group.
                    fileGroupingExtensions.Add("Microsoft Office documents", officeDocumentExtensions);
                    fileGroupingExtensions.Add("Spreadsheets", spreadsheetExtensions);
                    fileGroupingExtensions.Add("Databases", databaseExtensions);
                    fileGroupingExtensions.Add("Archives", archiveExtensions);
                    fileGroupingExtensions.Add("Accounts files", accountsExtensions);
                    fileGroupingExtensions.Add("Audio files", audioExtensions);
                    fileGroupingExtensions.Add("Backup files", backupExtensions);
                    fileGroupingExtensions.Add("CAD, CAM & 3D", cadcamExtensions);
                    fileGroupingExtensions.Add("Camera RAW files", cameraExtensions);
                    fileGroupingExtensions.Add("Code files", codeExtensions);
                    fileGroupingExtensions.Add("Configuration files", configExtensions);
                    fileGroupingExtensions.Add("Disk images", diskImageExtensions);
                    fileGroupingExtensions.Add("Documents", documentsExtensions);
                    fileGroupingExtensions.Add("E-Books", ebookExtensions);
                    fileGroupingExtensions.Add("Email", emailExtensions);
                    fileGroupingExtensions.Add("Encrypted files", encryptedExtensions);
                    fileGroupingExtensions.Add("Executable files", executablesExtensions);
                    fileGroupingExtensions.Add("Images", imageExtensions);
                    fileGroupingExtensions.Add("Internet files", internetExtensions);
                    fileGroupingExtensions.Add("Plugins", pluginExtensions);
                    fileGroupingExtensions.Add("Text files", textExtensions);
                    fileGroupingExtensions.Add("Vector graphics", vectorExtensions);
                    fileGroupingExtensions.Add("Videos", videoExtensions);
                }
                return fileGroupingExtensions;
            }
        }

        /// <summary>
        /// <seealso cref="FileGroupingExtensions"/> helps build the groups that exist, returns the actual tag, not whats in the system master, each returned tag is db attached but possibly hasnt been SAVED/COMMITTED yet!
        /// </summary>
        public List<ITagText> AddFileExtTagsIfMissing(ref IUnitOfWork uow, string extension, string fullPathandNameOfFile)
        {
            // Normalises the extension so that " pdf" and ".Pdf" both become ".PDF". A null
            // extension throws here, before any tag work is done.
            extension = extension.Trim().ToUpper();
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            IBaseTag parent = GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.FileExtensionType);

            ITypeTag type = null;
            List<string> groups = new List<string>();
            // The tag type is picked by first match: the common Office list wins over the media
            // list, and an extension in neither gets the unclassified type. The comparer makes
            // each lookup ignore the case used in the lists.
            if (commonOfficeDocumentsExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                type = GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.CoreFileExtensionType);
            }
            else if (commonMediaExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                type = GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.PictureVideoSoundExtensionType);
            }
            else
            {
                type = GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.UnclassifiedFileExtensionTypes);
            }

            List<ITagText> toReturn = new List<ITagText>();
            //ALWAYS add the extension tag & get its icon & image
            ITagText tagExt = AddTagIfMissing<ITagText, string>(ref uow, extension, "Extension Type", type, parent, false, parent.RummageHardCodedMasterTagType);
            toReturn.Add(tagExt);
            // Refreshes the description and icon when the tag has no image, or was last modified
            // more than 30 days before the current UTC time. For example, a tag last changed 31
            // days ago is refreshed, while one changed 29 days ago is not.
            if (tagExt.ITagImage == null || tagExt.LastModifiedDateTime < DateTime.UtcNow.Subtract(new TimeSpan(30, 0, 0, 0)))
            {//Lets not try to read the OS more than once per month for imagery of associated program icons
                tagExt.Description = fileTypeService.GetFullTypeNameForExtension(extension);
                byte[] icon = fileTypeService.GetDefaultIconForExtension(extension);
                // Reads the icon from the actual file only as a fallback, when a path was given,
                // the lookup by extension found nothing, and the file still exists.
                if (fullPathandNameOfFile != null && icon == null && File.Exists(fullPathandNameOfFile)) { icon = fileTypeService.GetDefaultIconForExtensionUsingActualFile(fullPathandNameOfFile); }
                // With no icon found the image stays null, so the refresh condition still holds on
                // the next call and the lookup is tried again.
                if (icon != null)
                {
                    // The icon bytes are fetched or added as an image record labelled with the
                    // freshly read description, and that record is linked to the extension tag.
                    tagExt.ITagImage = GetAssociatedImageAddIfMissing(ref uow, icon, tagExt.Description);
                }
            }
            //So is there any group that we added in the groups local variable, add it given its a reference type, has no impact on the actual munual find
            foreach (string groupName in this.FileGroupingExtensions.Keys)
            {
                // Collects every group whose extension array contains the normalised extension,
                // ignoring case, in the dictionary's key order.
                if (this.FileGroupingExtensions[groupName].Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    groups.Add(groupName);
                }
            }

            foreach (string groupPerExt in groups)
            {
                // Each matching group becomes its own tag with the same type and parent as the
                // extension tag. For example, an extension listed under both Documents and Text
                // files returns three tags in all.
                toReturn.Add( AddTagIfMissing<ITagText, string>(ref uow, groupPerExt, "", type, parent, false, parent.RummageHardCodedMasterTagType));
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a one-line status text with one count per step a running stage still has to do
        /// on a queued record. Finished and deleted records and records with any failures are left
        /// out.
        /// </summary>
        public string DetailOfFileImportRecordsStillNeedingSomeProcessing(ref IUnitOfWork uow)
        {
            // Starts as the error text, so a failure in the very first query still returns
            // something readable.
            string res = "Error Collecting";
            // Any exception is swallowed, including a null scalar result failing on ToString, and
            // the text built up to that point is returned. A partial status line can therefore
            // come back.
            try
            {
                 repository.GetIQuerableListOfRecords<IFileImport>(uow);

                int count = -1;
                // Every step count leaves out completed, deleted and failed records, and records
                // in state 3. A result that does not parse leaves count at 0, since TryParse sets
                // it to 0 on failure.
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where HashOfFile is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res = "Left to Hash:" + count;

                count = -1;
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where CreatedNTFSLink is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res += "  Left to Create NTFS Links:" + count;

                count = -1;
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where StoredInContentsInIndex is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res += "  Left to Store Contents in Index:" + count;

                count = -1;
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where DoneBasicSearchForTags is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res += "  Left to do basic tagging: " + count;

                count = -1;
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where FileLinkConnected is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res += "  Left to Create FileLink Record:" + count;

                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where CreatedRequiredSupportingRecords is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
                res += "  Left to Create Supporting Data:" + count;

                // The delete count is the reverse case: it counts only state 3 records that are
                // still open and have no failures.
                Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where FileChangeState=3 AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FailureCount<1").ToString(), out count);
                res += "  Left to Delete:" + count;


                // The last figure is the Count() of FileImportRecordsNeedingSomeProcessing, a
                // separate member from the summing FileImportRecordsStillNeedingSomeProcessing
                // below.
                res += "  Remaining Files to process:" + this.FileImportRecordsNeedingSomeProcessing(ref uow).Count();
            }
            catch
            {//Ignore errors
            }


            return res;
        }

        /// <summary>
        /// Sums the per-step counts of the detail text, so a record missing several steps is
        /// counted once per step. For example, one record lacking both hash and file link adds 2.
        /// </summary>
        public int FileImportRecordsStillNeedingSomeProcessing(ref IUnitOfWork uow)
        {
             repository.GetIQuerableListOfRecords<IFileImport>(uow);

            // Runs the same seven queries as the detail text, in a different order, which does not
            // change the sum.
            int total = 0;
            int count = 0;

            // There is no try/catch here, so a failed query or a null scalar throws to the caller.
            // The detail text, by contrast, hides such errors.
            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where CreatedNTFSLink is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where StoredInContentsInIndex is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where DoneBasicSearchForTags is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where FileLinkConnected is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where CreatedRequiredSupportingRecords is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where HashOfFile is null AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FileChangeState!=3 AND FailureCount<1").ToString(), out count);
            total += count;

            // Records waiting to be deleted are added too, even though the step counts above leave
            // them out. Each open state 3 record without failures therefore adds exactly 1.
            Int32.TryParse(uow.ExecuteScalar("select count(*) from FileImport where FileChangeState=3 AND IsCompleted=0 AND IsDeletedLANTENO=0 AND FailureCount<1").ToString(), out count);
            total += count;


            // Records with any failures never count, so a backlog made up only of failed records
            // still totals 0.
            return total;
        }

        #endregion



    }
}
