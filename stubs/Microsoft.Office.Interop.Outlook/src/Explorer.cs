// Stand-in for Outlook's Explorer (main window) and Selection (Microsoft.Office.Interop.Outlook; Outlook
// is not rebuilt): the folder shown and the items selected in it, with the FolderSwitch and
// SelectionChange events. Showing another folder clears the selection.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Explorer
    {
        private readonly List<object> _selection = new List<object>();
        private MAPIFolder _currentFolder;

        internal Explorer(MAPIFolder currentFolder)
        {
            _currentFolder = currentFolder;
        }

        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public MAPIFolder CurrentFolder
        {
            get { return _currentFolder; }
            set
            {
                _currentFolder = value;
                _selection.Clear();
                var handler = FolderSwitch;
                if (handler != null)
                    handler();
            }
        }

        public Selection Selection
        {
            get { return new Selection(_selection); }
        }

        public void ClearSelection()
        {
            _selection.Clear();
            RaiseSelectionChange();
        }

        public void AddToSelection(object Item)
        {
            if (!_selection.Contains(Item))
                _selection.Add(Item);
            RaiseSelectionChange();
        }

        private void RaiseSelectionChange()
        {
            var handler = SelectionChange;
            if (handler != null)
                handler();
        }
    }

    public class Selection : IEnumerable<object>
    {
        private readonly List<object> _items;

        internal Selection(IEnumerable<object> items)
        {
            _items = items.ToList();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[object Index]
        {
            get { return _items[System.Convert.ToInt32(Index) - 1]; }
        }

        public IEnumerator<object> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
