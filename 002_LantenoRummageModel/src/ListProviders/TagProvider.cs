using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using Lanteno.Rummage.Interfaces.Repository;
using Lanteno.Rummage.Model.RummageDBSRC;
using Lanteno.Utils.Interfaces.Lists;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Rummage.Model.ListProviders
{
    /// <summary>
    /// Hands a list the stored tags a page at a time, at most a given number of them, read in
    /// the default unit of work.
    /// </summary>
    public class TagProvider : IItemsProvider<IBaseTag>
    {
        private readonly int numberToGet;

        /// <summary>
        /// Provides at most numberToGet tags.
        /// </summary>
        public TagProvider(int numberToGet)
        {
            this.numberToGet = numberToGet;
        }

        public int FetchCount()
        {
            return Math.Min(BaseTag.GetAllTags((IUnitOfWork)XpoDefault.Session).Count(), numberToGet);
        }

        public IList<IBaseTag> FetchRange(int startIndex, int count)
        {
            return BaseTag.GetAllTags((IUnitOfWork)XpoDefault.Session).Take(numberToGet).Skip(startIndex).Take(count).ToList();
        }
    }
}
