/*
 * Wraps an entity of type T with the sync bookkeeping that workflow stages read and update, such
 * as status, sync id and date, conflict details and resolution choices. Setting SyncStatus keeps
 * the old value in PreviousSyncStatus, and EntityData gives a JSON snapshot of Context.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;

namespace MellaLor.QuickBooks.Workflow
{
    public class Auditable<T>
    {
        private string _syncStatus;

        public T Context { get; set; }

        public string SyncId { get; set; }
        public DateTime SyncDate { get; set; }
        public string SyncStatus
        {
            get
            {
                return _syncStatus;
            }
            // Each assignment first shifts the current value into PreviousSyncStatus. Setting "A"
            // and then "B" leaves PreviousSyncStatus as "A"; setting the same value twice makes
            // both equal.
            set
            {
                PreviousSyncStatus = _syncStatus;
                _syncStatus = value;
            }
        }
        public string Version { get; set; }
        public string LinkStatus { get; set; }
        public string IgnoreStatus { get; set; }
        public string EntityData
        {
            // Serialized with Json.NET default settings on every read, and "{}" when Context is
            // null. The empty setter discards assigned values, so the text always reflects
            // Context.
            get
            {
                if (Context == null)
                {
                    return "{}";
                }

                using (StringWriter writer = new StringWriter())
                {
                    JsonSerializer serializer = JsonSerializer.Create();
                    serializer.Serialize(writer, Context);
                    return writer.ToString();
                }
            }
            set { }
        }
        public string ConflictErrorCode { get; set; }
        public string ConflictErrorElement { get; set; }
        public string ConflictErrorMessage { get; set; }
        public string ConflictErrorDetail { get; set; }
        public string ResolutionType { get; set; }
        public string OperationType { get; set; }
        public string ClientId { get; set; }
        public string CustomerId { get; set; }
        public string Id { get; set; }
        public string PreviousSyncStatus { get; set; }
        public bool CreateAsNew { get; set; }
        /// <summary>
        /// XmlIgnore leaves these four members out of XmlSerializer output and input.
        /// </summary>
        [XmlIgnore]
        public bool UpdateExisting { get; set; }
        [XmlIgnore]
        public string FieldName { get; set; }
        [XmlIgnore]
        public int FieldLimit { get; set; }
        [XmlIgnore]
        public string InvalidChar { get; set; }
    }
}
