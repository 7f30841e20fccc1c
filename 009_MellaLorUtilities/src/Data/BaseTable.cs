/*
 * Base for a table in a SQL database: subclasses supply its name, version and create statement,
 * and share a purge of old rows by their EventTime column.
 */
using System;
using System.Data;

namespace MellaLor.Utilities.Data
{
    public abstract class BaseTable
    {
        protected const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public abstract string CreateTableSQL();
        public abstract string TableName { get; }
        public abstract int VersionID { get; }

        public void DeleteOldData(IDbConnection conn, int days)
        {
            using (IDbCommand cmd = conn.CreateCommand())
            {
                // The cutoff is midnight today minus the given days; with days 7, every row dated
                // before the day seven days ago is removed.
                cmd.CommandText = string.Format("delete from {0} where EventTime < Date('{1}')", TableName,
                                                DateTime.Today.AddDays(-days).ToString(DateTimeFormat));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
