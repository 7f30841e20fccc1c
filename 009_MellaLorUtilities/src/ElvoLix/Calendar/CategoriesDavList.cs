/*
 * Keeps calendar categories in a list that drops any added item whose Color already appears, and
 * carries the HTTP status of the response that filled it. AddRange sends each source item through
 * Add, so the same color filter applies to merges. It then copies the source list's StatusCode.
 * Insert and the indexer setter write straight to the inner list without the color check, so those
 * paths can hold repeated colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MellaLor.Utilities.Extensions;
using System.Collections;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    public class CategoriesDavList : IList<CategoriesDav>
    {
        private readonly List<CategoriesDav> _categories = new List<CategoriesDav>();
        public HttpStatusCode StatusCode { get; set; }

        public CategoriesDavList()
        {

        }

        #region Add

        public void Add(CategoriesDav item)
        {
            // The first category per color wins, and a later item with the same Color but another
            // Name is ignored without notice. The comparison is exact under the invariant culture.
            // A stored category with a null Color throws here.
            if (_categories.FindAll(category => category.Color.Equals(item.Color, StringComparison.InvariantCulture)).Any()) return;
            _categories.Add(item);
        }

        public void AddRange(CategoriesDavList categories)
        {
            categories._categories.ForEach(Add);
            // The status of the last merged list replaces this one's, even when its items were all
            // rejected as duplicates.
            StatusCode = categories.StatusCode;
        }
        #endregion

        #region categorie tooling

        public List<string> GetColorList()
        {
            // GroupBy yields groups in the order their keys first appear, so the result has one
            // color per group in first-seen order. What counts as the same color is decided by
            // ComparableValue's equality.
            var check = _categories.GroupBy(category => new ComparableValue<string>(category.Color))
                                   .Select(clientGroup => clientGroup.First().Color);
            return check.ToList();
        }

        public CategoriesDav Find(string categoryName)
        {
            // Matches Name exactly under the invariant culture and returns the first hit, or null
            // when no category has that name.
            return _categories.FirstOrDefault(category => category.Name.Equals(categoryName, StringComparison.InvariantCulture));
        }
        #endregion

        #region Base Actions

       

        public void Clear()
        {
            _categories.Clear();
        }

        public bool Contains(CategoriesDav item)
        {
            return _categories.Contains(item);
        }

        public void CopyTo(CategoriesDav[] array, int arrayIndex)
        {
            _categories.CopyTo(array, arrayIndex);
        }

        public bool Remove(CategoriesDav item)
        {
            return _categories.Remove(item);
        }

        public int Count
        {
            get { return _categories.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<CategoriesDav> GetEnumerator()
        {
            return _categories.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(CategoriesDav item)
        {
            return _categories.IndexOf(item);
        }

        public void Insert(int index, CategoriesDav item)
        {
            // Bypasses the color check in Add.
            _categories.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _categories.RemoveAt(index);
        }

        public CategoriesDav this[int index]
        {
            get { return _categories[index]; }
            set { _categories[index] = value; }
        }
        #endregion
    }
}
