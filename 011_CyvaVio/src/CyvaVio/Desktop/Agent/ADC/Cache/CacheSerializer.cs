using MellaLor.Utilities;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyvaVio.Desktop.Agent.ADC.Cache
{
    /// <summary>
    /// Saves and loads one object to a file with BinaryFormatter. The locks are static per TValue,
    /// so instances with different file names but the same type still share them.
    /// </summary>
    public class CacheSerializer<TValue> where TValue : class
    {
        static readonly BinaryFormatter _serializer = new BinaryFormatter();
        static readonly object _lockDataFile = new object();
        static readonly object _lockTempFile = new object();

        internal string FilePath { get; set; }
        internal string FileName { get; set; }

        /// <summary>
        /// When FilePath is null, the app-data folder is used.
        /// </summary>
        public string DataFile { get { return Path.Combine(FilePath ?? FolderLocations.AppDataFolder, FileName); } }
        internal string TempFile { get { return Path.Combine(FilePath ?? FolderLocations.AppDataFolder, string.Format("{0}.tmp", FileName)); } }

        public CacheSerializer()
            : this("CacheSerializer.dat")
        { }

        public CacheSerializer(string fileName)
            : this(null, fileName)
        { }

        public CacheSerializer(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }

        /// <summary>
        /// Save serializable cache information to file
        /// First save is to a temp file then temp file is migrated to data file
        /// This ensure you will not create corrupted data files
        /// </summary>
        /// <param name="cache">The cache object to persist</param>
        public void Save(TValue cache)
        {
            // Passing a null cache does nothing, so the existing data file is left as it is.
            if (cache == null)
            {
                return;
            }

            lock (_lockTempFile)
            {
                try
                {
                    // See if directory exists; if not create it
                    string cacheFileDirectory = Path.GetDirectoryName(TempFile);
                    // The directory-creation failure is rethrown here; the outer catch logs it
                    // and the method returns without publishing.
                    try
                    {
                        if (!Directory.Exists(cacheFileDirectory))
                        {
                            Context.Current.Logger.DebugFormat("Folder '{0}' not found, creating new one.", cacheFileDirectory);
                            Directory.CreateDirectory(cacheFileDirectory);
                        }
                    }
                    catch (Exception exception)
                    {
                        Context.Current.Logger.ErrorFormat("Unable to create folder '{0}': {1}", cacheFileDirectory, exception.Message);
                        throw;
                    }

                    // Save to temp file
                    using (FileStream fileStream = new FileStream(TempFile, FileMode.Create))
                    {
                        try
                        {
                            _serializer.Serialize(fileStream, cache);
                        }
                        catch (System.Runtime.Serialization.SerializationException exception)
                        {
                            // A serialization failure is logged and rethrown, so the partly written
                            // temp file is not published.
                            Context.Current.Logger.WarnFormat("Failed to serialize. Reason: {0}", exception.Message);
                            throw;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Context.Current.Logger.ErrorFormat("Unable to write serialized data. Reason: {0}", exception.Message);
                    return;
                }

                // The data-file lock is taken inside the temp-file lock. Load takes only the
                // data-file lock, so a Load cannot see the file mid-swap.
                lock (_lockDataFile)
                {
                    PublishTempFile();
                }
            }
        }

        /// <summary>
        /// Publish temp file data
        /// We don't know if data file exists or not
        /// We really want the temp file saved so don't return on exception
        /// </summary>
        private void PublishTempFile()
        {
            try
            {
                // File.Move fails if the target exists, so the data file is deleted first. If the
                // move then fails, no data file is left.
                File.Delete(DataFile);
            }
            catch (Exception exception)
            {
                Context.Current.Logger.ErrorFormat("Unable to remove '{0}' file: {1}", DataFile, exception.Message);
            }
            try
            {
                File.Move(TempFile, DataFile);
            }
            catch (Exception exception)
            {
                Context.Current.Logger.ErrorFormat("Unable to move '{0}' file to {1}: {2}", TempFile, DataFile, exception.Message);
            }
        }

        /// <summary>
        /// Load serialized information from file
        /// </summary>
        /// <returns>The de-serialized object from file</returns>
        public TValue Load()
        {
            // This check is made outside the lock, so the file can be replaced between the check
            // and the open.
            if (!File.Exists(DataFile))
            {
                return default(TValue);
            }

            lock (_lockDataFile)
            {
                using (FileStream fileStream = new FileStream(DataFile, FileMode.Open))
                {
                    bool remove = false;
                    try
                    {
                        return (TValue)_serializer.Deserialize(fileStream);
                    }
                    catch (System.Runtime.Serialization.SerializationException exception)
                    {
                        Context.Current.Logger.WarnFormat("Failed to deserialize. Reason: {0}", exception.Message);
                        // An unreadable file is deleted so later loads return default instead of
                        // failing again.
                        remove = true;
                        return default(TValue);
                    }
                    finally
                    {
                        // The stream is closed before the delete, because Windows will not delete
                        // an open file.
                        fileStream.Close();
                        if (remove)
                        {
                            try
                            {
                                File.Delete(DataFile);
                            }
                            catch (Exception exception)
                            {
                                Context.Current.Logger.WarnFormat("Unable to remove '{0}' file: {1}", DataFile, exception.Message);
                            }
                        }
                    }
                }
            }
        }
    }
}
