/*
 * Prepares the per-profile SQLite database behind the Entity Framework context, whose three DbSets
 * expose the entity classes defined beside it. InitDb first sets process-wide state: it points the
 * DataDirectory slot at a profile folder and turns off Entity Framework's own initializer. It then
 * runs DatabaseExistenceCheck over a raw SQLite connection. That check creates any missing table
 * with hand-written SQL and uses the SchemaVersion table to bring an older UploadFileInfoes table
 * up to the current version by adding columns one step at a time.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;

using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;

namespace CyvaVio.Desktop.Agent
{
    public class PaDatabase : DbContext
    {
        /// <summary>
        /// Sets the DataDirectory for the DbContext to use.
        /// This means that PaDatabase can now create its own database for a user profile.
        /// When upgraded, if upgrading from a version prior to the
        /// SQLite database being per profile make sure to add a migration file to do the transfer.
        /// </summary>
        /// <param name="userProfileName">The name to give the database.</param>
        public static void InitDb(string userProfileName)
        {
            // Each profile name gets its own subfolder under the application data folder;
            // Path.Combine throws on a null name.
            var dataDirectory = Path.Combine(FolderLocations.AppDataFolder, userProfileName);

            // Make sure there is a file
            WindowsOSHelper.CreateDirectoryIfNotExists(dataDirectory);

            // The slot is AppDomain-wide, so every later connection string in this process that
            // uses a |DataDirectory| placeholder resolves to this folder, and calling InitDb again
            // with another profile switches all of them.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);

            // A null initializer stops Entity Framework from creating or checking the database,
            // which leaves the schema entirely to DatabaseExistenceCheck.
            Database.SetInitializer<PaDatabase>(null);

            // Runs after SetData so that any |DataDirectory| in the connection string already
            // resolves to the new folder.
            DatabaseExistenceCheck();
        }

        private static void DatabaseExistenceCheck()
        {
            // ConnectionStrings returns null for a missing entry, so without a PaDatabase entry in
            // the config this line throws NullReferenceException.
            string connectionString = ConfigurationManager.ConnectionStrings["PaDatabase"].ConnectionString;
            Context.Current.Logger.DebugFormat("DatabaseExistenceCheck(). ConnectionString: '{0}', DataDirectory: '{1}'", connectionString, AppDomain.CurrentDomain.GetData("DataDirectory"));

            // This method was intended to create the database if it does not exist,
            // but has been modified to do some manual schema migration
            const int CurrentSchemaVersion = 4;
            // Raising CurrentSchemaVersion needs a matching case in UpdateFileInfoSchema and
            // matching columns in CreateUploadFileInfoes; otherwise new and upgraded databases end
            // up with different tables.
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                using (SQLiteCommand cmd = con.CreateCommand())
                {
                    // Need to check if the schema version table exists since we dont know what version adc we are upgrading from.
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='SchemaVersion'";
                    // ExecuteScalar returns null when sqlite_master has no matching row, which is
                    // how each check below detects a missing table.
                    object val = cmd.ExecuteScalar();

                    // A database without SchemaVersion is stamped with the current version when it has
                    // no UploadFileInfoes table yet, otherwise with version 1 so the upgrade steps run.
                    if (val == null)
                    {
                        // The table must exist before InitializeSchemaVersion, because that call
                        // inserts into it.
                        CreateSchemaVersion(con);
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='UploadFileInfoes'";
                        // For a brand-new file this stamps 4, and UploadFileInfoes is then created
                        // with every column, so no upgrade runs. For a file that has only an older
                        // UploadFileInfoes it stamps 1, the check below finds no row equal to 4,
                        // and steps 2, 3 and 4 run.
                        InitializeSchemaVersion(con, cmd.ExecuteScalar() == null ? CurrentSchemaVersion : 1);
                    }

                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='FileHistories'";
                    val = cmd.ExecuteScalar();

                    // make sure that the FileHistories table exists
                    if (val == null)
                    {
                        // Neither FileHistories nor FolderQueueItems has any upgrade step, so
                        // these tables are only ever created with their full column list.
                        CreateFileHistories(con);
                    }

                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='FolderQueueItems'";
                    val = cmd.ExecuteScalar();
                    // make sure the FolderQeue Table exists
                    if (val == null)
                    {
                        CreateFolderQueueItemsTable(con);
                    }

                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='UploadFileInfoes'";
                    val = cmd.ExecuteScalar();
                    // make sure the UploadFileInfoes Table exists
                    if (val == null)
                    {
                        // A table created here already has every column of version 4, so the
                        // upgrade branch is skipped.
                        CreateUploadFileInfoes(con);
                    }
                    else
                    {
                        // check that the upload file info table is up to date based on our schema version
                        cmd.CommandText = string.Format("SELECT SchemaVersionNumber FROM SchemaVersion WHERE SchemaVersionNumber = {0}", CurrentSchemaVersion);
                        
                        // Null means the stored number is not 4, either older or newer;
                        // UpdateFileInfoSchema then works out which steps to run.
                        object schemaVal = cmd.ExecuteScalar();
                        if (schemaVal == null)
                        {
                            UpdateFileInfoSchema(con, CurrentSchemaVersion);
                        }
                    }
                }
            }
        }

        private static void CreateSchemaVersion(SQLiteConnection conn)
        {
            // Meant to hold one row: InitializeSchemaVersion inserts it and UpdateSchemaVersion
            // rewrites every row.
            string sql = @"
Create table SchemaVersion
(
       [SchemaVersionKey] Integer primary key autoincrement,
       [SchemaVersionNumber] int NOT NULL
);";

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static void InitializeSchemaVersion(SQLiteConnection conn, int schemaVersionNumber)
        {
            string sql = "Insert into SchemaVersion (SchemaVersionNumber) values ({0});";
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format(sql, schemaVersionNumber);
                cmd.ExecuteNonQuery();
            }
        }

        private static void UpdateSchemaVersion(SQLiteConnection conn, int newVersion)
        {
            // With no WHERE clause, every row is set; with the single row from
            // InitializeSchemaVersion, that row is the stored version.
            string sql = "Update SchemaVersion SET SchemaVersionNumber = {0};";
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format(sql, newVersion);
                cmd.ExecuteNonQuery();
            }
        }

        private static void CreateFileHistories(SQLiteConnection conn)
        {
            // Columns mirror the mapped FileHistory properties; Type and ADCLastModified are
            // NotMapped and have no column, and ADCLastModifiedPersisted is the only nullable
            // column.
            string sql = @"
Create table FileHistories
(
       [FileHistoryKey] Integer primary key autoincrement,
       [FilePath] TEXT NOT NULL,
       [FileHistoryID] int not null,
       [Time]  DateTime NOT NULL,
       [ADCLastModifiedPersisted] TEXT
);";

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static void CreateUploadFileInfoes(SQLiteConnection conn)
        {
            // Includes every column UploadFileInfo maps, among them all columns the upgrade steps
            // add, so a table created here matches one upgraded to version 4. Enum-backed ints are
            // NOT NULL and hold the raw enum values.
            string sql = @"
Create table UploadFileInfoes
(
       [Counter] Integer primary key autoincrement,
       [Guid] TEXT ,
       [LocalPath] TEXT ,
       [WebPath] TEXT ,
       [EndPointPath] TEXT ,
       [EmailMoveSource] TEXT ,
       [EmailDestination] TEXT ,
       [UnreadMsg] TEXT ,
    [NoMappingNeeded] Boolean,
    [DestinationUrlPath] TEXT,
    [SourceURL] TEXT,
    [NewFileName] TEXT,
       [Action] int not null,
       [OverwriteActionImpl] int not null,
       [Status] int not null,
       [UploadSnapshot_Action] int not null,
       [UploadFailureDirectory] TEXT ,
       [UploadTempFilePath] TEXT ,
       [CreationDate] DateTime,
       [QueuedTime] DateTime,
    [KeepAnnotations] int not null
);";

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static void CreateFolderQueueItemsTable(SQLiteConnection conn)
        {
            // Columns mirror the mapped FolderQueueItem properties. Because this table has no
            // upgrade step, a column added here reaches only databases that do not yet have the
            // table.
            string sql = @"
                Create table FolderQueueItems
                (
                       [Counter] Integer primary key autoincrement,
                       [Guid] TEXT,
                       [QueuedTime] DateTime,
                       [CreationDate] DateTime,
                       [FolderAction] int not null,
                       [DuplicateAction] int not null,
                       [ProgressStatus] int not null,
                       [RefreshFolder] Boolean,
                       [FailCount] int not null,
                       [LocalPath] TEXT,
                       [WebPath] TEXT,
                       [SourceURL] TEXT,
                       [DestinationUrl] TEXT,
                       [NewFolderName] TEXT
                );";

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static void UpdateFileInfoSchema(SQLiteConnection conn, int currentVersion)
        {
            System.Collections.Generic.List<int> newVersionsOfDb = new System.Collections.Generic.List<int>();

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Check to see what version we are
                int previousVersion = -1;
                // Reads the highest stored version, which is simply the one row when SchemaVersion
                // holds a single row.
                cmd.CommandText = "Select max(SchemaVersionNumber) from SchemaVersion;";
                 previousVersion = Convert.ToInt32(cmd.ExecuteScalar());

                if(previousVersion == -1)
                {
                    return;
                }

                // Put all the new versions to make in order
                // if the previous version is 1 and current version is 3, we need to add versions 2 and 3
                for (int i = previousVersion + 1; i <= currentVersion; i++)
                {
                    // Example: stored 1 and current 4 give the list 2, 3, 4, applied in ascending
                    // order. A stored version at or above 4 gives an empty list, and nothing runs.
                    newVersionsOfDb.Add(i);
                }

                foreach( int newVersion in newVersionsOfDb)
                {

                    // Each step records its version only after its columns are handled, so a stop
                    // partway through leaves the last finished step recorded; numbers without a
                    // case are skipped and leave SchemaVersion untouched.
                    switch (newVersion)
                    {

                        // The first time we have to do schema upgrades
                        case 2:
                            // This ALTER has no try block, so a failure propagates out through
                            // InitDb with the stored version unchanged. SQLite requires a non-null
                            // default when adding a NOT NULL column, and the 0 fills existing
                            // rows.
                            cmd.CommandText = "alter table UploadFileInfoes add column KeepAnnotations int default 0 not null;";
                            cmd.ExecuteNonQuery();
                            UpdateSchemaVersion(conn, newVersion);
                            break;
                        
                        case 3:
                            try
                            {
                                // Each column has its own try block, so a failure on one column
                                // does not stop the rest. Any error is swallowed and step 3 is
                                // recorded anyway; existing rows read back null in these nullable
                                // columns.
                                cmd.CommandText = string.Format("ALTER TABLE UploadFileInfoes ADD COLUMN DestinationUrlPath TEXT ");
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                //do nothing, column exits
                            }
                            
                            try
                            {
                                cmd.CommandText = string.Format("ALTER TABLE UploadFileInfoes ADD COLUMN NoMappingNeeded Boolean ");
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                //do nothing, column exits
                            }

                            try
                            {
                                cmd.CommandText = string.Format("ALTER TABLE UploadFileInfoes ADD COLUMN SourceURL TEXT ");
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                //do nothing, column exits
                            }

                            try
                            {
                                cmd.CommandText = string.Format("ALTER TABLE UploadFileInfoes ADD COLUMN NewFileName TEXT ");
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                //do nothing, column exits
                            }
                          
                            UpdateSchemaVersion(conn, newVersion);
                            break;
                        case 4:
                            try
                            {
                                // Uses the same guarded pattern as step 3, here for one column.
                                cmd.CommandText = string.Format("ALTER TABLE UploadFileInfoes ADD COLUMN UnreadMsg TEXT ");
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                //do nothing, column exits
                            }

                            UpdateSchemaVersion(conn, newVersion);
                            break;
                    }
                }
            }  
        }
        /// <summary>
        /// By Entity Framework's default pluralizing convention, these sets map to the tables
        /// FileHistories, UploadFileInfoes and FolderQueueItems, which are the names
        /// DatabaseExistenceCheck creates.
        /// </summary>
        public DbSet<FileHistory> MonitoredFiles { get; set; }
        public DbSet<UploadFileInfo> UploadFiles { get; set; }
        public DbSet<FolderQueueItem> FolderQueue { get; set; }
    }
}
