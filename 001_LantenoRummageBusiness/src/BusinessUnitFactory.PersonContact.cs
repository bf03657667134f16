/*
 * Turns a contact into tags, if the contact has a non-blank full name. Each usable name part
 * becomes a text tag under the People master tag and joins a tag collection named after the full
 * name. The contact's picture, if any, is attached to that collection. All work goes through the
 * passed unit of work, which is committed between steps.
 */
using System;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.Enums;
using System.Linq;
using Lanteno.Utils.Interfaces.Interfaces3rdParty;

namespace Lanteno.Rummage.Business
{
	public partial class BusinessUnitFactory : IBusinessUnitFactory
	{
		/// <summary>
		/// For first name Ann, last name Lee and full name Ann Lee, three tags are added with the
		/// FirstNames, LastNames and FullNames types, and all three join the collection headed Ann
		/// Lee.
		/// </summary>
		public void AddIContactToPeopleAndProducePersonGrp (ref IUnitOfWork uow, IContact person)
		{
			if (person != null && !string.IsNullOrWhiteSpace (person.FullName)) {

				IBaseTag hardCodedPeopleRecTag = this.GetHardCodedMasterTagAddIfMissing (ref uow, RummageHardCodedMasterTags.People);
				ITagCollectionHeader personTagCollectionHeader = this.GetTagCollectionHeaderAddIfMissing (ref uow, true, true, person.FullName, person.FullName);
				IAssociatedImage associatedPersonImage = null;
				if (person.Picture != null) {
					associatedPersonImage = this.GetAssociatedImageAddIfMissing (ref uow, person.Picture, person.FullName);
					personTagCollectionHeader.ITagCollectionImage = associatedPersonImage;
				}

				ITypeTag typeTag = null;
				IBaseTag addedTag = null;

				// A name part is skipped when it is blank, a single character, or found in
				// commonWords ignoring case, so initials and common words never become tags.
				if (!string.IsNullOrWhiteSpace (person.FirstName) && person.FirstName.Length > 1 && !commonWords.Contains (person.FirstName, StringComparer.OrdinalIgnoreCase)) {
					typeTag = this.GetHardCodedTagTypeAddIfMissing (ref uow, RummageHardCodedTagTypes.FirstNames);
					addedTag = this.AddTagIfMissing<ITagText, string> (ref uow, person.FirstName, string.Empty, typeTag, hardCodedPeopleRecTag, true, hardCodedPeopleRecTag.RummageHardCodedMasterTagType);
					GetTagCollectionMemberAddIfMissing (ref uow, personTagCollectionHeader, addedTag);
				}
				// Runs whether or not a first-name tag was added.
				uow.CommitChanges ();

				if (!string.IsNullOrWhiteSpace (person.LastName) && person.LastName.Length > 1 && !commonWords.Contains (person.LastName, StringComparer.OrdinalIgnoreCase)) {
					typeTag = this.GetHardCodedTagTypeAddIfMissing (ref uow, RummageHardCodedTagTypes.LastNames);
					addedTag = this.AddTagIfMissing<ITagText, string> (ref uow, person.LastName, string.Empty, typeTag, hardCodedPeopleRecTag, true, hardCodedPeopleRecTag.RummageHardCodedMasterTagType);
					GetTagCollectionMemberAddIfMissing (ref uow, personTagCollectionHeader, addedTag);
					uow.CommitChanges ();
				}

				if (!string.IsNullOrWhiteSpace (person.FullName) && person.FullName.Length > 1 && !commonWords.Contains (person.FullName, StringComparer.OrdinalIgnoreCase)) {
					typeTag = this.GetHardCodedTagTypeAddIfMissing (ref uow, RummageHardCodedTagTypes.FullNames);
					addedTag = this.AddTagIfMissing<ITagText, string> (ref uow, person.FullName, string.Empty, typeTag, hardCodedPeopleRecTag, true, hardCodedPeopleRecTag.RummageHardCodedMasterTagType);
					GetTagCollectionMemberAddIfMissing (ref uow, personTagCollectionHeader, addedTag);
				}
					
				// addedTag holds whichever tag was added last, normally the full-name tag, and it
				// gets the same image record as the collection.
				if (person.Picture != null && addedTag != null) {
					addedTag.ITagImage = associatedPersonImage;
				}
				uow.CommitChanges ();
			}
		}
	}
}
