/*
 * Turns one fixed DateTimeSpecialEnum value into a time range measured from the current UTC clock,
 * gives it a display label and counts the stored files whose modified or created date falls in
 * that range. Start and End are worked out again from DateTime.UtcNow on every read, so nothing is
 * cached and the range moves with the clock. Counting runs raw SQL through the unit of work
 * borrowed from the parent tag, so a parent has to be set before CountOfLinkedFiles is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.RummageDBSRC
{
    /// <summary>
    /// One of the date ranges relative to now under the Date master tag, built in memory and never
    /// stored, so the persistence members throw rather than act. A range "ago" runs from that long
    /// ago to now, a range "time" or "next" from now to that long ahead; yesterday and tomorrow are
    /// whole days. Times are UTC, as the file dates are stored.
    /// </summary>
    [NonPersistent]
    public class TagHardCodedDateGroup : ITagHardCodedDateGroup
    {
        /// <summary>
        /// The parameter names type and parent are the ones the container is given.
        /// </summary>
        public TagHardCodedDateGroup(DateTimeSpecialEnum type, IBaseTag parent)
        {
            // The range kind is fixed for the object's life, while the parent can later be
            // replaced through IParentTag.
            this.type = type;
            this.parent = parent;
        }

        #region ISimpleTagDate Members
        public DateTime Start
        {
            get
            {
                // Only the "ago" kinds and Yesterday and Tomorrow pick a start of their own; every
                // other kind starts at the moment of reading.
                DateTime now = DateTime.UtcNow;
                switch (type)
                {
                    // Midnight at the start of the previous UTC day: read at 14:30 on the 10th,
                    // Start is 00:00 on the 9th.
                    case DateTimeSpecialEnum.Yesterday:
                        return now.Date.AddDays(-1);
                    // Midnight at the start of the next UTC day: read on the 10th, Start is 00:00
                    // on the 11th.
                    case DateTimeSpecialEnum.Tomorrow:
                        return now.Date.AddDays(1);
                    case DateTimeSpecialEnum.FiveYearsAgo:
                        return now.AddYears(-5);
                    case DateTimeSpecialEnum.OneYearAgo:
                        return now.AddYears(-1);
                    case DateTimeSpecialEnum.TenYearsAgo:
                        return now.AddYears(-10);
                    case DateTimeSpecialEnum.LastWeek:
                        return now.AddDays(-7);
                    case DateTimeSpecialEnum.LastMonth:
                        return now.AddMonths(-1);
                    case DateTimeSpecialEnum.TwoHoursAgo:
                        return now.AddHours(-2);
                    // All the "from now" and "next" kinds land here, so their ranges open at the
                    // moment of reading.
                    default:
                        return now;
                }
            }
        }

        public DateTime End
        {
            get
            {
                // Mirrors Start: the "from now" and "next" kinds pick an end, and the "ago" kinds
                // fall through to now.
                DateTime now = DateTime.UtcNow;
                switch (type)
                {
                    case DateTimeSpecialEnum.Yesterday:
                        // One millisecond before today's midnight, so Yesterday runs from
                        // 00:00:00.000 to 23:59:59.999 of the previous day and leaves today out.
                        return now.Date.AddMilliseconds(-1);
                    case DateTimeSpecialEnum.Tomorrow:
                        // Two days past today's midnight, less one millisecond, is the last
                        // instant of tomorrow: read on the 10th, End is 23:59:59.999 on the 11th.
                        return now.Date.AddDays(2).AddMilliseconds(-1);
                    case DateTimeSpecialEnum.FiveYearsFromNow:
                        return now.AddYears(5);
                    case DateTimeSpecialEnum.OneYearFromNow:
                        return now.AddYears(1);
                    case DateTimeSpecialEnum.TenYearsFromNow:
                        return now.AddYears(10);
                    case DateTimeSpecialEnum.NextWeek:
                        return now.AddDays(7);
                    case DateTimeSpecialEnum.NextMonth:
                        return now.AddMonths(1);
                    case DateTimeSpecialEnum.InTwoHours:
                        return now.AddHours(2);
                    default:
                        return now;
                }
            }
        }
        #endregion

        #region ISimpleTag Members
        public string TagAsTxt
        {
            get
            {
                // Yesterday and Tomorrow have no case here and fall to the default.
                switch (type)
                {
                    case DateTimeSpecialEnum.FiveYearsAgo:
                        return "5 Years Ago";
                    case DateTimeSpecialEnum.FiveYearsFromNow:
                        return "5 Years Time";
                    case DateTimeSpecialEnum.OneYearAgo:
                        return "1 Year Ago";
                    case DateTimeSpecialEnum.OneYearFromNow:
                        return "1 Year Time";
                    case DateTimeSpecialEnum.TenYearsAgo:
                        return "10 Years Ago";
                    case DateTimeSpecialEnum.TenYearsFromNow:
                        return "10 Years Time";
                    case DateTimeSpecialEnum.LastWeek:
                        return "Last week";
                    case DateTimeSpecialEnum.NextWeek:
                        return "Next week";
                    case DateTimeSpecialEnum.LastMonth:
                        return "Last month";
                    case DateTimeSpecialEnum.NextMonth:
                        return "Next month";
                    case DateTimeSpecialEnum.TwoHoursAgo:
                        return "Two hours ago";
                    case DateTimeSpecialEnum.InTwoHours:
                        return "In Two hours";
                    default:
                        // The enum member's name, for example "Yesterday".
                        return type.ToString();
                }
            }
        }

        public string HashOfTagData
        {
            // The label in upper case, for example "LAST WEEK" for LastWeek.
            get { return TagAsTxt.ToUpper(); }
        }

        /// <summary>
        /// Number of stored files modified or created in the range.
        /// </summary>
        public int CountOfLinkedFiles
        {
            get
            {
                // Counts FileLink rows whose GCRecord is null where either date lies in the range,
                // bounds included by between; a file whose two dates both match is still one row
                // and counts once. Start and End are read again here, each from its own clock
                // reading.
                return Convert.ToInt32(UnitOfWork.ExecuteScalar("select count(*) from FileLink where GCRecord is null"
                                                                + " and ((FileLastModifiedDate between @p0 and @p1) or (FileCreatedDate between @p0 and @p1))",
                                                                new object[] { Start, End }));
            }
        }

        /// <summary>
        /// The parent tag's unit of work.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            // With no parent the unit of work is null.
            get { return parent == null ? null : parent.UnitOfWork; }
        }

        public IBaseTag IParentTag
        {
            get { return parent; }
            set { parent = value; }
        }

        public RummageHardCodedMasterTags RummageHardCodedMasterTagType
        {
            // Always Date, the master tag these ranges sit under; the setter throws, so the kind
            // cannot be changed.
            get { return RummageHardCodedMasterTags.Date; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// A date group has no child tags.
        /// </summary>
        public IList<ISimpleTag> DynamicChildTags
        {
            // A new empty list on each read, so adding to it changes nothing for the tag.
            get { return new List<ISimpleTag>(); }
        }

        public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText)
        {
            // Count and search text are ignored; the result is always empty.
            return DynamicChildTags.AsQueryable();
        }

        public IQueryable<ISimpleTag> MatchingChildTags(int numberToGet, string searchText, IUnitOfWork unitOfWork)
        {
            // The unit of work is ignored as well, giving the same empty result as the other
            // overload.
            return DynamicChildTags.AsQueryable();
        }

        /// <summary>
        /// A plain auto property, not a database key: it holds what a caller assigns, 0 by default.
        /// </summary>
        public int Oid { get; set; }

        public string Description
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public ITypeTag ITypeOfTag
        {
            // No type tag is reported; assigning one throws.
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public IAssociatedImage ITagImage
        {
            // No image is reported; assigning one throws.
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public bool IncludeTagInTxtContentSearches
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool IsPrimaryTag
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public void AfterConstruction()
        {
            throw new NotImplementedException();
        }

        public DateTime CreatedDateTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public DateTime LastModifiedDateTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public void Reload()
        {
            throw new NotImplementedException();
        }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public void Delete()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The range's name, which lists show.
        /// </summary>
        public override string ToString()
        {
            // Lists show the same label as TagAsTxt.
            return TagAsTxt;
        }
        #endregion

        #region INotifyPropertyChanged members
        /// <summary>
        /// This notifies any listeners when a Property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Internal Implementation
        /// <summary>
        /// Picks the branch that Start, End and TagAsTxt each take.
        /// </summary>
        private readonly DateTimeSpecialEnum type;
        /// <summary>
        /// Source of the unit of work CountOfLinkedFiles queries with.
        /// </summary>
        private IBaseTag parent;
        #endregion
    }
}
