/*
 * Represents a date range as an in-memory tag whose linked files are found by query rather than
 * stored. LinkedFiles builds an XPO query over FileLink records from Start and End each time it is
 * read, and CountOfLinkedFiles counts the result of that query. The query runs against UnitOfWork.
 * UnitOfWork comes from the constructor, or from the parent tag once one is assigned through
 * ISimpleTag.IParentTag. TagAsTxt renders the range for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Lanteno.Rummage.Interfaces.Repository;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Enums;
using System.Collections;
using System.Globalization;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC {
	/// <summary>
	/// XPO's NonPersistent attribute keeps this class out of the database mapping, so instances
	/// live only in memory.
	/// </summary>
	[NonPersistent]
	public class TagCustomDateGroup : ITagCustomDateGroup {


		/// <summary>
		/// The uow may be null here, in which case UnitOfWork later borrows the parent tag's.
		/// Nothing orders start and end. If start is later than end, neither inclusive range can
		/// hold, so the query finds no files.
		/// </summary>
		public TagCustomDateGroup(IUnitOfWork uow, DateTime start, DateTime end)
			: base() {
			unitOfWork = uow;
			Start = start;
			End = end;
		}
		#region Data fields:
		private DateTime start;
		public DateTime Start {
			get { return start; }
			set { start = value; }
		}
		private DateTime end;
		public DateTime End {
			get { return end; }
			set { end = value; }
		}
		/// <summary>
		/// Not set by the constructor, so it stays 0 until assigned.
		/// </summary>
		private int oid;
		public int Oid {
			get { return oid; }
			set { oid = value; }
		}

		#endregion
		/// <summary>
		/// A file matches if either its last-modified or its created date lies inclusively between
		/// the bounds. For a range of 1 to 31 March, a file created in February but modified on 10
		/// March matches through its modified date. DateTime comparison includes the time of day.
		/// With End at midnight on 31 March, a file modified at 14:00 that day is excluded. The
		/// query is deferred and only runs when enumerated.
		/// </summary>
		private IQueryable<FileLink> DateStartEndToIQueryable(DateTime startDate, DateTime endDate) {
			return from a in new XPQuery<FileLink>((Session)UnitOfWork)
				   where
						((a.FileLastModifiedDate.CompareTo(startDate) >= 0 &&
							a.FileLastModifiedDate.CompareTo(endDate) <= 0) ||
						 (a.FileCreatedDate.CompareTo(startDate) >= 0 &&
							a.FileCreatedDate.CompareTo(endDate) <= 0))
				   select a;
		}


		/// <summary>
		/// IQueryable's covariance lets the FileLink query be returned as ISimpleFileLink. A new
		/// query is built on every read, so later changes to Start or End take effect.
		/// </summary>
		public IQueryable<ISimpleFileLink> LinkedFiles {
			get { return DateStartEndToIQueryable(Start, End); }
		}

		/// <summary>
		/// Each read runs a fresh count query. The result is not cached.
		/// </summary>
		public int CountOfLinkedFiles {
			get { return LinkedFiles.Count(); }
		}
		#region ISimpleTag Members

		private IUnitOfWork unitOfWork = null;
		public IUnitOfWork UnitOfWork {
			get {
				// The parent's unit of work is copied only when none was given and both the parent
				// and its unit of work exist. Once copied, it is kept even if the parent later
				// changes.
				if (null == unitOfWork && null != IParentTag && null != IParentTag.UnitOfWork) {
					unitOfWork = IParentTag.UnitOfWork;

				}
				return unitOfWork;
			}
		}
		/// <summary>
		/// Assigned only through the explicit ISimpleTag.IParentTag setter below.
		/// </summary>
		private IBaseTag parentTag;
		private IBaseTag IParentTag {
			get { return parentTag; }
			set { parentTag = value; }
		}
		public string Description {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
		private bool isAliasTag = false;
		public bool IsAliasTag {
			get { return isAliasTag; }
			set { isAliasTag = value; }
		}
		private IBaseTag simpleTagParentTag;
		/// <summary>
		/// This explicit implementation keeps its own field and also sets the private IParentTag
		/// used by UnitOfWork, so a tag built without a unit of work falls back to its parent's.
		/// </summary>
		IBaseTag ISimpleTag.IParentTag {
			get { return simpleTagParentTag; }
			set { simpleTagParentTag = value; IParentTag = value; }
		}

		/// <summary>
		/// Always null
		/// </summary>
		public ITypeTag ITypeOfTag {
            get { return null; }
			set { throw new NotImplementedException(); }
		}


		/// <summary>
		/// Returns CustomDateGroup whatever the instance's state.
		/// </summary>
		public RummageHardCodedMasterTags RummageHardCodedMasterTagType {
			get { return RummageHardCodedMasterTags.CustomDateGroup; }
			set { throw new NotImplementedException(); }
		}

		public TagDataTypeEnum TypeOfObject {
			get { throw new NotImplementedException(); }

		}
		public IAssociatedImage ITagImage {
			get { return null; }
			set { throw new NotImplementedException(); }
		}

		public string GetHashOfDataInTag() {
			throw new NotImplementedException();
		}
		public string HashOfTagData {
			get { throw new NotImplementedException(); }
		}
		public string TxtForDisplayFromTag() {
			throw new NotImplementedException();
		}
		/// <summary>
		/// Uses the current culture's short date pattern, such as M/d/yyyy under en-US, so the text
		/// varies by locale. The time of day is dropped, so ranges differing only in hours render
		/// the same.
		/// </summary>
		public string TagAsTxt {
			get {
				return string.Format("{0} - {1}",
					Start.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern),
					End.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
			}
		}


		public IBaseTagLocalMetadata ILocalMetadataRecord {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public IQueryable<ITypeTag> TypesUsedInChildrenOfTag() {
			throw new NotImplementedException();
		}
		public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText) {
			throw new NotImplementedException();
		}
		public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText, IUnitOfWork unitOfWork) {
			return MatchingChildTags(numberToGet, searchText);
		}
		public IQueryable<ISimpleTag> MatchingChildTagsOfAGivenType(ITypeTag typpe, int numberToGet, string searchText) {
			throw new NotImplementedException();
		}
		public IQueryable<ISimpleTag> MatchingChildTagsOfAGivenType(ITypeTag typpe, string searchText) {
			throw new NotImplementedException();
		}

		public IQueryable<ISimpleTag> GetChildTagsThatHaveChildren() {
			throw new NotImplementedException();
		}


		public IList<ISimpleTag> DynamicChildTags {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool Favourite {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool IncludeTagInTxtContentSearches {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}


		public bool IsPrimaryTag {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public void AfterConstruction() {
			throw new NotImplementedException();
		}

		public DateTime CreatedDateTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		public DateTime LastModifiedDateTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		public void Reload() {
			throw new NotImplementedException();
		}

		public void Save() {
			throw new NotImplementedException();
		}

		public void Delete() {
			throw new NotImplementedException();
		}

		#endregion
		#region INotifyPropertyChanged members
		/// <summary>
		/// This notifies any listeners when a Property changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}

}
