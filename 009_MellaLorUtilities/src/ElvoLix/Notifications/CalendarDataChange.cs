using System.Collections.Generic;
using System.Linq;

namespace MellaLor.Utilities.ElvoLix.Notifications
{
    /// <summary>
    /// Items of a calendar folder that changed in the agent's cache, and what happened to them.
    /// </summary>
    public class CalendarDataChange
    {
        public CalendarDataChange(string folderId, IEnumerable<string> itemIdentifiers, CalendarDataAction action)
        {
            FolderId = folderId;
            ItemIdentifiers = itemIdentifiers != null ? itemIdentifiers.ToList() : new List<string>();
            Action = action;
        }

        public string FolderId { get; private set; }

        public IEnumerable<string> ItemIdentifiers { get; private set; }

        public CalendarDataAction Action { get; private set; }
    }
}
