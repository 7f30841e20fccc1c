using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MellaLor.Utilities.Data
{
    /// <summary>
    /// One row per connect or disconnect of a process to the bus. A disconnect that no later
    /// connect of the same process has cleared stays "unannounced" until the tray has shown it
    /// (UpdateDisplayed).
    /// </summary>
    public class CommunicationState : BaseTable
    {
        public enum JabberConnectionStatus
        {
            Connected = 0,
            Disconnected = 1
        }

        private const int _versionID = 1;
        private const string _tableName = "CommunicationStates";

        private readonly GlobalDb _db;
        private readonly object[] _values = new object[Enum.GetValues(typeof(Fields)).Cast<int>().Max() + 1];
        private enum Fields { Key = 0, EventTime = 1, Source = 2 }

        internal CommunicationState(GlobalDb db)
        {
            _db = db;
        }

        public override string TableName
        {
            get { return _tableName; }
        }

        public override int VersionID
        {
            get { return _versionID; }
        }

        public long? Key
        {
            get { return (long?)_values[(int)Fields.Key]; }
        }

        public DateTime EventTime
        {
            get { return (DateTime)_values[(int)Fields.EventTime]; }
        }

        /// <summary>The process that connected or disconnected.</summary>
        public string Source
        {
            get { return (string)_values[(int)Fields.Source]; }
        }

        public override string CreateTableSQL()
        {
            return string.Format("create table [{0}]([Key] Integer primary key autoincrement, [EventTime] datetime not null, " +
                                 "[Source] text not null, [Status] integer not null, [Displayed] integer not null default 0)", TableName);
        }

        /// <summary>Records that this process connected to or disconnected from the bus.</summary>
        public void Insert(JabberConnectionStatus status, DateTime eventTime)
        {
            using (var conn = _db.Open(this))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("insert into {0}(EventTime, Source, Status, Displayed) values(@time, @source, @status, 0)", TableName);
                GlobalDb.AddParameter(cmd, "@time", eventTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
                GlobalDb.AddParameter(cmd, "@source", CurrentSource());
                GlobalDb.AddParameter(cmd, "@status", (int)status);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Disconnects not yet shown whose process has not connected again since, oldest first.
        /// </summary>
        public List<CommunicationState> GetUnAnnounced()
        {
            var rows = new List<CommunicationState>();
            using (var conn = _db.Open(this))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format(
                    "select d.[Key], d.EventTime, d.Source from {0} d " +
                    "where d.Status = @disconnected and d.Displayed = 0 and not exists (" +
                    "select 1 from {0} c where c.Source = d.Source and c.Status = @connected and c.[Key] > d.[Key]) " +
                    "order by d.[Key]", TableName);
                GlobalDb.AddParameter(cmd, "@disconnected", (int)JabberConnectionStatus.Disconnected);
                GlobalDb.AddParameter(cmd, "@connected", (int)JabberConnectionStatus.Connected);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new CommunicationState(_db);
                        row._values[(int)Fields.Key] = Convert.ToInt64(reader.GetValue(0));
                        // The provider may already hand a datetime column back as DateTime.
                        var time = reader.GetValue(1);
                        row._values[(int)Fields.EventTime] = time is DateTime
                            ? (DateTime)time
                            : DateTime.ParseExact(Convert.ToString(time, CultureInfo.InvariantCulture), DateTimeFormat, CultureInfo.InvariantCulture);
                        row._values[(int)Fields.Source] = Convert.ToString(reader.GetValue(2));
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>Marks the rows with these keys as shown to the user.</summary>
        public void UpdateDisplayed(List<long> keys)
        {
            if (keys == null || keys.Count == 0)
                return;

            using (var conn = _db.Open(this))
            using (var transaction = conn.BeginTransaction())
            {
                foreach (var key in keys)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = transaction;
                        cmd.CommandText = string.Format("update {0} set Displayed = 1 where [Key] = @key", TableName);
                        GlobalDb.AddParameter(cmd, "@key", key);
                        cmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        private static string CurrentSource()
        {
            // Under Mono every process is called "mono", so the program's own name is preferred.
            var entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : Process.GetCurrentProcess().ProcessName;
        }
    }
}
