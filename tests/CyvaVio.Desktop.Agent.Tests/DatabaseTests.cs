using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MellaLor.Utilities;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    /// <summary>
    /// PaDatabase over EF6 + System.Data.SQLite under Mono: one database per profile folder.
    /// </summary>
    [Collection("Agent")]
    public class DatabaseTests : IDisposable
    {
        private readonly string _profile = "test-" + Guid.NewGuid().ToString("N");

        private string DataDirectory
        {
            get { return Path.Combine(FolderLocations.AppDataFolder, _profile); }
        }

        private string DatabaseFile
        {
            get { return Path.Combine(DataDirectory, "PaDatabase.sqlite"); }
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
        }

        private static List<string> Columns(SQLiteConnection con, string table)
        {
            var columns = new List<string>();
            using (var cmd = new SQLiteCommand("PRAGMA table_info(" + table + ")", con))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            return columns;
        }

        private static object Scalar(SQLiteConnection con, string sql)
        {
            using (var cmd = new SQLiteCommand(sql, con))
            {
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void InitDb_CreatesEveryTableOfANewProfileAtTheCurrentVersion()
        {
            PaDatabase.InitDb(_profile);

            Assert.True(File.Exists(DatabaseFile));
            using (var con = new SQLiteConnection("Data Source=" + DatabaseFile))
            {
                con.Open();
                Assert.Equal(4L, Convert.ToInt64(Scalar(con, "SELECT max(SchemaVersionNumber) FROM SchemaVersion")));
                Assert.Contains("FileHistoryID", Columns(con, "FileHistories"));
                Assert.Contains("ProgressStatus", Columns(con, "FolderQueueItems"));
                Assert.Contains("UnreadMsg", Columns(con, "UploadFileInfoes"));
            }
        }

        private const string VersionOneUploadTable = "create table UploadFileInfoes ([Counter] Integer primary key autoincrement, [Guid] TEXT, [LocalPath] TEXT, [WebPath] TEXT, [EndPointPath] TEXT, [EmailMoveSource] TEXT, [EmailDestination] TEXT, [Action] int not null, [OverwriteActionImpl] int not null, [Status] int not null, [UploadSnapshot_Action] int not null, [UploadFailureDirectory] TEXT, [UploadTempFilePath] TEXT, [CreationDate] DateTime, [QueuedTime] DateTime)";

        /// <summary>
        /// Makes the profile's database with the given statements, lets InitDb upgrade it and checks
        /// that the upload table got every later column and the schema is at version 4.
        /// </summary>
        private void UpgradeFrom(params string[] statements)
        {
            Directory.CreateDirectory(DataDirectory);
            using (var con = new SQLiteConnection("Data Source=" + DatabaseFile))
            {
                con.Open();
                foreach (var sql in statements)
                {
                    using (var cmd = new SQLiteCommand(sql, con)) { cmd.ExecuteNonQuery(); }
                }
            }

            PaDatabase.InitDb(_profile);

            using (var con = new SQLiteConnection("Data Source=" + DatabaseFile))
            {
                con.Open();
                var columns = Columns(con, "UploadFileInfoes");
                foreach (var added in new[] { "KeepAnnotations", "DestinationUrlPath", "NoMappingNeeded", "SourceURL", "NewFileName", "UnreadMsg" })
                {
                    Assert.Contains(added, columns);
                }

                Assert.Equal(4L, Convert.ToInt64(Scalar(con, "SELECT max(SchemaVersionNumber) FROM SchemaVersion")));
            }
        }

        [Fact]
        public void InitDb_UpgradesAVersionOneUploadTableStepByStep()
        {
            UpgradeFrom(
                "create table SchemaVersion ([SchemaVersionKey] Integer primary key autoincrement, [SchemaVersionNumber] int NOT NULL)",
                "insert into SchemaVersion (SchemaVersionNumber) values (1)",
                VersionOneUploadTable,
                "insert into UploadFileInfoes (Guid, LocalPath, Action, OverwriteActionImpl, Status, UploadSnapshot_Action) values ('old', '/tmp/old.txt', 1, 0, 0, 2)");

            using (var con = new SQLiteConnection("Data Source=" + DatabaseFile))
            {
                con.Open();
                Assert.Equal(0L, Convert.ToInt64(Scalar(con, "SELECT KeepAnnotations FROM UploadFileInfoes WHERE Guid = 'old'")));
            }
        }

        [Fact]
        public void InitDb_UpgradesAnUploadTableFromBeforeTheSchemaVersionTable()
        {
            UpgradeFrom(VersionOneUploadTable);
        }

        [Fact]
        public void FileHistory_TheLastEventIsTheLatestInTimeAndOnlyRowsWithAServerDateCountForLastModified()
        {
            PaDatabase.InitDb(_profile);
            var path = Path.Combine(DataDirectory, "a.docx");
            var serverTime = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);

            FileHistory.SaveFileEvent(path, new DateTime(2024, 3, 2), FileHistoryType.Uploaded, serverTime);
            // Saved later, but dated earlier: it is not the last event.
            FileHistory.SaveFileEvent(path, new DateTime(2024, 3, 1), FileHistoryType.MarkedForUpload);

            var last = FileHistory.GetLastEvent(path);
            Assert.Equal(FileHistoryType.Uploaded, last.Type);

            FileHistory.SaveFileEvent(path, new DateTime(2024, 3, 3), FileHistoryType.Downloading);
            Assert.Equal(FileHistoryType.Downloading, FileHistory.GetLastEvent(path).Type);

            var withServerDate = FileHistory.GetLastEventWithLastModifed(path);
            Assert.Equal(FileHistoryType.Uploaded, withServerDate.Type);
            Assert.Equal(serverTime, withServerDate.ADCLastModified.Value.ToUniversalTime());

            Assert.Null(FileHistory.GetLastEvent(Path.Combine(DataDirectory, "never-seen.docx")));
        }

        [Fact]
        public void ResetPendingUploads_MarksOnlyUploadsThatNothingFollowedAsFailed()
        {
            PaDatabase.InitDb(_profile);
            var stuck = Path.Combine(DataDirectory, "stuck.pdf");
            var finished = Path.Combine(DataDirectory, "finished.pdf");

            FileHistory.SaveFileEvent(stuck, DateTime.Now.AddMinutes(-5), FileHistoryType.Uploading);
            FileHistory.SaveFileEvent(finished, DateTime.Now.AddMinutes(-5), FileHistoryType.Uploading);
            FileHistory.SaveFileEvent(finished, DateTime.Now.AddMinutes(-4), FileHistoryType.Uploaded);

            FileHistory.ResetPendingUploads();

            Assert.Equal(FileHistoryType.FailedUpload, FileHistory.GetLastEvent(stuck).Type);
            Assert.Equal(FileHistoryType.Uploaded, FileHistory.GetLastEvent(finished).Type);
        }
    }
}
