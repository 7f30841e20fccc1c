/*
 * Keeps a map from product name to folder path and answers lookups over it in both directions.
 * Keys are unique, so each product has at most one path, but several products may share a path.
 * The reverse lookups then return whichever match the dictionary enumerates first.
 * StripPrefixFromFolderPath and IsFolderInCollection relate a full folder path back to a stored
 * product path.
 */
using System.Collections.Generic;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities.Extensions;

namespace MellaLor.Outlook2007.BusinessLogic
{
    public class ProductFolderPathPresenter
    {
        private readonly Dictionary<string, string> _map;

        public Dictionary<string, string> Map { get { return _map; } }

        public int EntryCount { get { return _map.Count; } }

        public IEnumerable<string> Products
        {
            // Returns a copied list, so callers can enumerate it while the map changes.
            get { return _map.Keys.ToList(); }
        }

        public ProductFolderPathPresenter()
        {
            _map = new Dictionary<string, string>();
        }

        public void AddToCollection(string productName, string folderPath)
        {
            // Adds or overwrites, so a repeated product name replaces its earlier path.
            if (_map.ContainsKey(productName))
            {
                _map[productName] = folderPath;
            }
            else
            {
                _map.Add(productName, folderPath);
            }
        }

        public void RemoveFromCollection(string productName)
        {
            if (_map.ContainsKey(productName))
            {
                _map.Remove(productName);
            }
        }

        public string GetFolderPathForProduct(string productFamily)
        {
            // A linear scan with exact, case-sensitive comparison; it returns null when the
            // product is absent.
            return (_map.Where(pair => pair.Key.Equals(productFamily)).Select(pair => pair.Value))
                .FirstOrDefault();
        }

        public string GetProductForFolderPath(string folderPath)
        {
            return (_map.Where(pair => pair.Value.Equals(folderPath)).Select(pair => pair.Key))
                .FirstOrDefault();
        }

        public string GetFullFolderPath(string partialFolderPath)
        {
            // A substring match rather than a prefix match: a stored path containing the partial
            // path anywhere qualifies.
            return (_map.Where(pair => pair.Value.Contains(partialFolderPath)).Select(pair => pair.Value))
                .FirstOrDefault();
        }

        public string StripPrefixFromFolderPath(string folderPath)
        {
            foreach (var pair in _map)
            {
                var pfpath = pair.Value;
                // The first stored path that is a prefix wins. With a stored path Root and input
                // Root\Clients the result is \Clients, keeping the leading separator. Unmatched
                // paths come back unchanged.
                if (!folderPath.StartsWith(pfpath)) continue;
                var end = folderPath.Length;
                var start = pfpath.Length;
                var strippedPath = folderPath.Substring(start, end - start);
                return strippedPath;
            }

            return folderPath;
        }

        public bool IsFolderInCollection(IFolder folderToFind)
        {
            var path = folderToFind.FolderPath;

            foreach (var pair in _map)
            {
                if (pair.Value.Equals(path)) return true;
            }

            foreach (var pair in _map)
            {
                // The second pass accepts a path built from the stored path after EnsureEndsWith
                // with a backslash, followed by the product name.
                var foundPath = pair.Value.EnsureEndsWith(@"\") + pair.Key;
                if (foundPath.Equals(path)) return true;
            }

            return false;
        }

        public void ClearCollection()
        {
            _map.Clear();
        }
    }
}
