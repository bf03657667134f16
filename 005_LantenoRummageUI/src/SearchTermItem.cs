using System.Collections.ObjectModel;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Utils.Interfaces.UI;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// One term of the search: a picked tag (BaseTag set) or typed free text (BaseTag null, the
    /// text in Description).
    /// </summary>
    public class SearchTermItem : ISearchTermItemRummage
    {
        /// <summary>
        /// A null tag makes this a free-text term searched by its description.
        /// </summary>
        public SearchTermItem(ISimpleTag baseTag, string description)
        {
            BaseTag = baseTag;
            Description = description;
        }

        /// <summary>
        /// The tag files must carry, or null for a free-text term.
        /// </summary>
        public ISimpleTag BaseTag { get; set; }

        #region ISearchTermItem Members

        public bool Exclude { get; set; }

        public string Description { get; set; }

        public byte[] IconToGoWithDesc { get; set; }

        public ObservableCollection<object> AdvancedContentsListForSearchTerm { get; set; }

        /// <summary>
        /// The temp table holding the full-text hits of a free-text term, once it has been
        /// searched.
        /// </summary>
        public string TempTableName { get; set; }

        #endregion

        #region ISearchTermBase Members

        public ISearchTermList OwnerOfSearchTerm { get; set; }

        #endregion
    }
}
