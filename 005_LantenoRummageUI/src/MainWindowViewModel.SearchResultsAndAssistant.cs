using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Interfaces.UI;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Utils.Interfaces.UI;
using DevExpress.Xpo;

namespace Lanteno.Rummage.UI
{
	public partial class MainWindowViewModel
	{
		#region Search Results

		/// <summary>
		/// Brings the results table in line with the search terms, then recounts the tags and
		/// publishes the files in the table as SearchResults. An added term that is still the
		/// newest of several only narrows the table; otherwise (a full refresh, the first term, or
		/// more terms added since, whose updates may not have run yet) the table is rebuilt from
		/// every term. Narrowing twice by the same term changes nothing. With no terms there are
		/// no results.
		/// </summary>
		public void UpdateSearchResults(bool refreshAll, ISearchTermItem addedItem = null)
		{
			lock (updateSearchResultsLock)
			{
				List<ISearchTermItemRummage> terms;
				lock (updateSearchListLock)
				{
					terms = SearchTermList.ToList();
				}
				if (refreshAll || addedItem == null || terms.Count <= 1 || terms.Last() != addedItem)
				{
					Lanteno.Rummage.Model.Helpers.Repository.DropTemporaryTable(fUow, resultsTableName);
					Lanteno.Rummage.Model.Helpers.Repository.CreateTemporaryTable(fUow, resultsTableName);
					bool freshResultsTable = true;
					foreach (var term in terms)
					{
						AppendSearchTermToResults(term, freshResultsTable, resultsTableName);
						freshResultsTable = false;
					}
				}
				else
				{
					AppendSearchTermToResults(addedItem, false, resultsTableName);
				}
				UpdateTagCounts();

				if (terms.Count == 0)
				{
					SearchResults = null;
					return;
				}
				var oids = new HashSet<int>(((Session)fUow).ExecuteQuery("Select OID from " + resultsTableName).ResultSet[0].Rows.Select(r => System.Convert.ToInt32(r.Values[0])));
				SearchResults = new XPQuery<FileLink>((Session)fUow).Where(f => oids.Contains(f.Oid));
			}
		}

		#endregion

		#region Search Term Assistant

		/// <summary>
		/// A picked suggestion or date group becomes a search term, which narrows the results;
		/// the text typed to find it is cleared.
		/// </summary>
		void AddTagExecute(ISimpleTag tag)
		{
			lock (updateSearchListLock)
			{
				SearchTermList.Add(new SearchTermItem(tag, tag.TagAsTxt));
			}
			SearchText = string.Empty;
		}

		#endregion
	}
}
