using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Matters of one or more accounts, with the HTTP status of the fetch that filled the list.
    /// Clients are found by their display name, matters by their name.
    /// </summary>
    public class MatterList : IList<Matter>
    {
        private readonly List<Matter> _matters = new List<Matter>();

        public MatterList()
        {
            // An empty list counts as fetched; a response carrying status 0 could not be
            // serialized.
            StatusCode = HttpStatusCode.OK;
        }

        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Set when the list joins the matters of several accounts.
        /// </summary>
        public bool DoesAggregate { get; set; }

        #region Add

        public void Add(Matter item)
        {
            _matters.Add(item);
        }

        /// <summary>
        /// Takes over the incoming list's status and aggregate flag.
        /// </summary>
        public void AddRange(MatterList matters)
        {
            matters._matters.ForEach(Add);
            StatusCode = matters.StatusCode;
            DoesAggregate = matters.DoesAggregate;
        }

        #endregion

        #region matter tooling

        /// <summary>
        /// Returns null when no matter of that client has this name.
        /// </summary>
        public Matter Find(string client, string matterName)
        {
            return _matters.FirstOrDefault(matter => matter.ClientDisplayName == client && matter.Name == matterName);
        }

        /// <summary>
        /// The id of the client with this display name, or an empty string.
        /// </summary>
        public string ClientId(string client)
        {
            var matter = _matters.FirstOrDefault(m => m.ClientDisplayName == client);
            return matter != null ? matter.ClientID : string.Empty;
        }

        /// <summary>
        /// The display name of the client of the matter with this id and name, or an empty string.
        /// </summary>
        public string FindClient(string matterId, string matterName)
        {
            var matter = _matters.FirstOrDefault(m => m.ID == matterId && m.Name == matterName);
            return matter != null ? matter.ClientDisplayName : string.Empty;
        }

        /// <summary>
        /// Each client display name once, in the order first seen.
        /// </summary>
        public List<string> GetDistinctClientList()
        {
            return _matters.Select(matter => matter.ClientDisplayName)
                           .Where(client => !string.IsNullOrEmpty(client))
                           .Distinct()
                           .ToList();
        }

        /// <summary>
        /// The display names of the clients that have a matter of this name.
        /// </summary>
        public List<string> GetDistinctClientList(string matterName)
        {
            return _matters.Where(matter => matter.Name == matterName)
                           .Select(matter => matter.ClientDisplayName)
                           .Where(client => !string.IsNullOrEmpty(client))
                           .Distinct()
                           .ToList();
        }

        /// <summary>
        /// The names of the matters of this client, each once.
        /// </summary>
        public List<string> GetDistinctMatterList(string client)
        {
            return _matters.Where(matter => matter.ClientDisplayName == client)
                           .Select(matter => matter.Name)
                           .Where(name => !string.IsNullOrEmpty(name))
                           .Distinct()
                           .ToList();
        }

        #endregion

        #region Base Actions

        public void Clear()
        {
            _matters.Clear();
        }

        public bool Contains(Matter item)
        {
            return _matters.Contains(item);
        }

        public void CopyTo(Matter[] array, int arrayIndex)
        {
            _matters.CopyTo(array, arrayIndex);
        }

        public bool Remove(Matter item)
        {
            return _matters.Remove(item);
        }

        public int Count
        {
            get { return _matters.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<Matter> GetEnumerator()
        {
            return _matters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(Matter item)
        {
            return _matters.IndexOf(item);
        }

        public void Insert(int index, Matter item)
        {
            _matters.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _matters.RemoveAt(index);
        }

        public Matter this[int index]
        {
            get { return _matters[index]; }
            set { _matters[index] = value; }
        }

        #endregion
    }
}
