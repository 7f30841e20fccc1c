/*
 * Defines the Entity Framework entity classes stored through PaDatabase and the static data-access
 * methods on FileHistory, each of which opens and disposes its own PaDatabase context. FileHistory
 * rows record events per file path, and the methods here only ever add rows. SaveFileEvent writes
 * one row, the two lookups return the newest matching row, and ResetPendingUploads appends a
 * FailedUpload row for each path whose newest row is still Uploading. On every class, the
 * enum-typed properties are NotMapped views over int properties, so only the int values reach the
 * database.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using MellaLor.Utilities.Extensions;

namespace CyvaVio.Desktop.Agent
{
    public class FileHistory
    {
        /// <summary>
        /// SQLite AUTOINCREMENT assigns this on insert with strictly increasing values, so a higher
        /// key means a later insert, which GetLastEventWithLastModifed relies on.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public long FileHistoryKey { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string FilePath { get; set; }

        /// <summary>
        /// Stored form of Type; ResetPendingUploads filters on this column directly because the
        /// NotMapped Type wrapper cannot appear in a LINQ to Entities query.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public int FileHistoryID { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public FileHistoryType Type
        {
            // The cast does no range check, so an int with no matching FileHistoryType member
            // comes back as that raw numeric value.
            get { return(FileHistoryType)FileHistoryID;  }
            set { FileHistoryID = (int)value;  }
        }

        /// <summary>
        /// dateTime of the Event
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime Time { get; set; }

        /// <summary>
        /// We persist this field (well string part of it - ADCLastModifiedPersisted) when we upload a file 
        /// so that when we recieve the file changed event, when infact nothing has been changed - ie.
        /// due to propagation we know whether the lastmodified time has been changed or not.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTime? ADCLastModified
        {
            get
            {
                // Empty or whitespace text is treated like null, so both yield no value.
                if (!String.IsNullOrWhiteSpace(ADCLastModifiedPersisted))
                {
                    // Accepts only the round-trip "O" layout the setter writes; RoundtripKind
                    // restores the Utc, Local or Unspecified kind encoded in the text, and text in
                    // any other layout throws FormatException.
                    return DateTime.ParseExact(ADCLastModifiedPersisted, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The value goes through StripPastMs before formatting, so later reads return
                    // that result rather than the value assigned. A Local value formats as date
                    // 10, T 1, time 8, fraction 8 and offset 6 characters, 33 in all, which fits
                    // the StringLength limit on ADCLastModifiedPersisted.
                    ADCLastModifiedPersisted = value.Value.StripPastMs().ToString("O");
                }
                else
                {
                    ADCLastModifiedPersisted = null;
                }
            }
        }
        /// <summary>
        /// For persistance we expose the string version of the datatime.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(33)]
        public string ADCLastModifiedPersisted { get; set; }

        #region DAO methods

        /// <summary>
        /// Gets the last event of the specified file if 
        /// such an event exists.
        /// </summary>
        /// <param name="filePath">The path to the file in which 
        /// to retrieve the history event.</param>
        /// <returns>The last event for the file.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [ExcludeFromCodeCoverage]
        public static FileHistory GetLastEventWithLastModifed(string filePath)
        {
            // Only rows that carry a last-modified string qualify, and the highest FileHistoryKey
            // (the latest insert) wins; null is returned when the path has no such row.
            FileHistory fh;

            // The context is disposed before the method returns, so changes made to the returned
            // entity are not saved by it.
            using (PaDatabase db = new PaDatabase())
            {
                fh = (from x in db.MonitoredFiles
                      where x.FilePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase)
                           && x.ADCLastModifiedPersisted != null
                      orderby x.FileHistoryKey descending
                      select x).FirstOrDefault()
                        ;
            }

            return fh;
        }

        /// <summary>
        /// Gets the last event of the specified file if 
        /// such an event exists.
        /// </summary>
        /// <param name="filePath">The path to the file in which 
        /// to retrieve the history event.</param>
        /// <returns>The last event for the file.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [ExcludeFromCodeCoverage]
        public static FileHistory GetLastEvent(string filePath)
        {
            FileHistory fh;

            using (PaDatabase db = new PaDatabase())
            {
                // Unlike GetLastEventWithLastModifed, this orders by event Time rather than by
                // key, so a row inserted later but carrying an earlier Time is not the last event.
                // Rows with or without a last-modified string both qualify, and null is returned
                // when the path has no rows.
                fh = (from x in db.MonitoredFiles
                      where x.FilePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase)
                      orderby x.Time descending
                      select x).FirstOrDefault()
                        ;
            }

            return fh;
        }

        /// <summary>
        /// Used "Upgrade" or migrate items that are "Uploading" to Failed upload.
        /// Added to deal with folder sync move and Root migration
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static void ResetPendingUploads()
        {
            List<FileHistory> results;

            // Get all the history for files that are uploading.
            using (PaDatabase db = new PaDatabase())
            {
                // Keeps each Uploading row for which no row of the same path has a later Time, so
                // the result holds only files whose newest event is Uploading. Example: path A
                // with Uploading at 10:00 and another event at 10:05 is skipped, while path B with
                // Uploading rows at 10:00 and 10:07 yields only the 10:07 row. A row with an equal
                // Time does not count as later. Paths here match by plain equality.
                results = (from fileHistory in db.MonitoredFiles
                           where fileHistory.FileHistoryID == (int)FileHistoryType.Uploading
                                 && !(from lastRec in db.MonitoredFiles
                                      where lastRec.FilePath == fileHistory.FilePath
                                            && lastRec.Time > fileHistory.Time
                                      select lastRec).AsEnumerable().Any()
                           select fileHistory)
                    .ToList();

                // move each item to failed upload
                results.ForEach(history => db.MonitoredFiles.Add(new FileHistory
                                                                     {
                                                                         ADCLastModifiedPersisted =
                                                                             history.ADCLastModifiedPersisted,
                                                                         FilePath = history.FilePath,
                                                                         Time = DateTime.Now,
                                                                         Type = FileHistoryType.FailedUpload
                                                                     }));

                // A single SaveChanges writes every added row; when nothing matched, nothing is
                // written.
                db.SaveChanges();
            }
        }

        [ExcludeFromCodeCoverage]
        internal static void SaveFileEvent(string filePath, DateTime time, FileHistoryType eventType)
        {
            // Passing null leaves ADCLastModifiedPersisted null, so GetLastEventWithLastModifed
            // skips this row.
            SaveFileEvent(filePath, time, eventType, null);
        }

        [ExcludeFromCodeCoverage]
        internal static void SaveFileEvent(string filePath, DateTime time, FileHistoryType eventType, DateTime? lastModifiedTime)
        {
            using (PaDatabase db = new PaDatabase())
            {
                // Assigning ADCLastModified runs its setter, so the time is passed through
                // StripPastMs and stored as round-trip text in ADCLastModifiedPersisted.
                db.MonitoredFiles.Add(new FileHistory
                                      {
                                          FilePath = filePath,
                                          Time = time,
                                          Type = eventType,
                                          ADCLastModified = lastModifiedTime
                                      }
                                      );
                db.SaveChanges();
            }
        }
        #endregion // DAO methods 
    }

    /// <summary>
    /// Row type for the UploadFileInfoes table. Each NotMapped enum property casts to and from an
    /// int property beside it, so writing either one changes the same stored value.
    /// </summary>
    public class UploadFileInfo
    {
        /// <summary>
        /// Assigned by SQLite AUTOINCREMENT when the row is inserted.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public long Counter { get; set; }
        public string Guid { get; set; }
        public string LocalPath { get; set; }
        public string UnreadMsg { get; set; }

        public string WebPath { get; set; }

        public string EndPointPath { get; set; }

        public string EmailMoveSource { get; set; }
        public string EmailDestination { get; set; }
        public bool NoMappingNeeded { get; set; }
        public string DestinationUrlPath {get;set;}
        public string SourceURL{get;set;}
        public string NewFileName { get; set; }
        /// <summary>
        /// Stored form of ActionType; the ActionType getter casts without a range check.
        /// </summary>
        public int Action { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.FileAction ActionType
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.FileAction)Action;  }
            set { Action = (int)value;  }
        }

        public int OverwriteActionImpl { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.DuplicacteFileOption OverwriteAction
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.DuplicacteFileOption)OverwriteActionImpl;  }
            set { OverwriteActionImpl = (int)value;  }
        }

        public int Status { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType ProgressType
        {
            get { return (MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType)Status; }
            set { Status = (int)value; }
        }

        /// <summary>
        /// The underscore name matches the UploadSnapshot_Action column that PaDatabase creates.
        /// </summary>
        public int UploadSnapshot_Action { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.UploadSnapshotAction UploadSnapshotAction
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.UploadSnapshotAction)UploadSnapshot_Action; }
            set { UploadSnapshot_Action = (int)value; }
        }

        /// <summary>
        /// Added by the version 2 schema step as a NOT NULL int with default 0, so rows that
        /// existed before that step hold 0.
        /// </summary>
        public int KeepAnnotations { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.KeepAnnotationsType KeepAnnotationsStatus
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.KeepAnnotationsType) KeepAnnotations; }
            set { KeepAnnotations = (int)value; }
        }

        public string UploadFailureDirectory { get; set; }

        public string UploadTempFilePath { get; set; }

        public DateTime? CreationDate { get; set; }

        public DateTime? QueuedTime { get; set; }
        
    }
    /// <summary>
    /// Row type for the FolderQueueItems table, using the same int-column and NotMapped-enum
    /// pairing as UploadFileInfo.
    /// </summary>
    public class FolderQueueItem
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Counter { get; set; }
        public string Guid { get; set; }
        public DateTime? QueuedTime { get; set; }
        public DateTime? CreationDate { get; set; }

        public int FolderAction { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.FolderOption FolderActionType
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.FolderOption)FolderAction; }
            set { FolderAction = (int)value; }
        }

        public int DuplicateAction { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.ElvoLix.Files.DuplicacteFolderOption DuplicateActionType
        {
            get { return (MellaLor.Utilities.ElvoLix.Files.DuplicacteFolderOption)DuplicateAction; }
            set { DuplicateAction = (int)value; }
        }

        public int ProgressStatus { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType ProgressStatusType
        {
            get { return (MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType)ProgressStatus; }
            set { ProgressStatus = (int)value; }
        }

        public bool RefreshFolder { get; set; }

        /// <summary>
        /// Backed by a NOT NULL int column; a new entity starts at 0.
        /// </summary>
        public int FailCount{get;set;}

        public string LocalPath{get;set;}

        public string WebPath {get;set;}

        /// <summary>
        /// The table column is spelled SourceURL; SQLite matches column names without regard to
        /// case, so this property maps to it.
        /// </summary>
        public string SourceUrl{get;set;}

        public string DestinationUrl {get;set;}

        public string NewFolderName{get;set;}
    }
}
