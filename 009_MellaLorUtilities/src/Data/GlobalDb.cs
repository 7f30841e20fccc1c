using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace MellaLor.Utilities.Data
{
    /// <summary>
    /// The database that all processes of the product share on a desktop (Global.db in the per-user
    /// application data folder). Each call opens its own connection, so the processes can use it
    /// side by side. Tables are created on first use and recreated when their VersionID changes.
    /// </summary>
    public class GlobalDb
    {
        private const string FileName = "Global.db";
        private const string VersionTable = "TableVersions";

        private static readonly object _schemaLock = new object();

        public GlobalDb()
            : this(Path.Combine(FolderLocations.AppDataFolder, FileName))
        {
        }

        public GlobalDb(string filePath)
        {
            FilePath = filePath;
            CommunicationStates = new CommunicationState(this);
        }

        public string FilePath { get; private set; }

        public CommunicationState CommunicationStates { get; private set; }

        /// <summary>An open connection on which the given table exists in its current version.</summary>
        internal IDbConnection Open(BaseTable table)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = FilePath, Version = 3, DefaultTimeout = 30 };
            var connection = new SQLiteConnection(builder.ConnectionString);
            try
            {
                connection.Open();
                EnsureTable(connection, table);
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private static void EnsureTable(IDbConnection connection, BaseTable table)
        {
            lock (_schemaLock)
            {
                Execute(connection, string.Format("create table if not exists [{0}]([TableName] text primary key, [VersionID] integer not null)", VersionTable));

                object stored;
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = string.Format("select VersionID from [{0}] where TableName = @name", VersionTable);
                    AddParameter(cmd, "@name", table.TableName);
                    stored = cmd.ExecuteScalar();
                }

                if (stored != null && stored != DBNull.Value && Convert.ToInt32(stored) == table.VersionID)
                    return;

                using (var transaction = connection.BeginTransaction())
                {
                    Execute(connection, string.Format("drop table if exists [{0}]", table.TableName));
                    Execute(connection, table.CreateTableSQL());
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = string.Format("insert or replace into [{0}](TableName, VersionID) values(@name, @version)", VersionTable);
                        AddParameter(cmd, "@name", table.TableName);
                        AddParameter(cmd, "@version", table.VersionID);
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        private static void Execute(IDbConnection connection, string sql)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        internal static void AddParameter(IDbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
