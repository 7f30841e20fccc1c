/*
 * Holds FileTypes entries from a calendar response along with the HTTP status that came with them,
 * and meets the IList contract by delegating every member to an inner List. Add keeps duplicates,
 * and AddRange appends all source items before taking the source's StatusCode. ConvertAll runs a
 * converter over every entry and then rebuilds each result from its FileExtension alone. The
 * returned list therefore holds new FileTypes objects, not the converted ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MellaLor.Utilities.Extensions;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    public class FileTypesList : IList<FileTypes>
    {
        private readonly List<FileTypes> _filetypes = new List<FileTypes>();
        public HttpStatusCode StatusCode { get; set; }

        public FileTypesList()
        {
            
        }

        #region Add

        public void Add(FileTypes item)
        {
            _filetypes.Add(item);
        }

        public void AddRange(FileTypesList typesList)
        {
            typesList._filetypes.ForEach(Add);
            // Overwrites this list's status with the merged list's, so after several merges the
            // last one wins.
            StatusCode = typesList.StatusCode;
        }
        #endregion

       

        #region Base Actions

        public bool Contains(FileTypes item)
        {
            return _filetypes.Contains(item);
        }

        public void Clear()
        {
            _filetypes.Clear();
        }

        public void CopyTo(FileTypes[] array, int arrayIndex)
        {
            _filetypes.CopyTo(array, arrayIndex);
        }

        public bool Remove(FileTypes item)
        {
            return _filetypes.Remove(item);
        }

        public int Count
        {
            get { return _filetypes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<FileTypes> GetEnumerator()
        {
            return _filetypes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(FileTypes item)
        {
            return _filetypes.IndexOf(item);
        }

        public void Insert(int index, FileTypes item)
        {
            _filetypes.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _filetypes.RemoveAt(index);
        }

        public FileTypes this[int index]
        {
            get { return _filetypes[index]; }
            set { _filetypes[index] = value; }
        }
        #endregion

        public FileTypesList ConvertAll(Converter<FileTypes, FileTypes> converter)
        {
            //we need to return a new list truely decoupled from the server
            var copyList = new FileTypesList();
            // The converter runs once per entry in order. Its outputs are read only for their
            // extension and then discarded.
            var fileTypeList = _filetypes.ConvertAll(converter);
            foreach (var fileType in fileTypeList)
            {
                // Only FileExtension carries over, so any other state set by the converter is
                // lost.
                copyList.Add(new FileTypes(fileType.FileExtension));
            }

            // copyList.StatusCode is never assigned, so it stays at default(HttpStatusCode), which
            // is 0.
            return copyList;
        }

    }
}
