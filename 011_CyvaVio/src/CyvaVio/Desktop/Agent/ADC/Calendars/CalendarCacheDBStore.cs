/*
 * Keeps calendar records in a single append-only binary file, with an in-memory map from each
 * record identifier to its byte offset. The file begins with a schema header: a 4-byte property
 * count, then each property name as a 4-byte length followed by UTF-8 bytes. After the header come
 * records: the identifier, then one string per schema property, all in the same length-prefixed
 * form. Removing a record only blanks its identifier in place. CompressDB, which the constructor
 * runs after reading the schema and building the index, rewrites the file with only the live
 * records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    /// <summary>
    /// Instance methods that touch the index or file position take _locker, and they can nest
    /// because Monitor locks are re-entrant. The setter calls Remove inside its own lock this way.
    /// </summary>
    public class CalendarCacheDBStore : ICalendarCacheDBStore
    {
        private readonly object _locker = new object();

        public CalendarCacheDBStore(String path)
        {
            _index = new Dictionary<String, long>();
            _cachePath = path;
            _logger = LogManager.GetLogger(typeof(Agent));
            // FileShare.Read lets the enumerator open its own read handle on the same path while
            // this read-write handle stays open.
            _cacheFile = File.Open(_cachePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            try
            {
                // The order matters: LoadIndex needs the _schemaSize and _schemaCount values that
                // ReadSchema sets, and CompressDB needs both the schema and the index.
                _schema = ReadSchema();
                LoadIndex();
                CompressDB();
            }
            catch(Exception e)
            {
                // Any failure during loading discards the file. The schema becomes empty and Clear
                // truncates the file to zero bytes.
                _logger.Error("Unable to initialize CalendarCacheDBStore.", e);
                _schema = new CalendarCacheSchema(new List<string>());
                Clear();
            }
        }

        /// <summary>
        /// Walks every record after the header and maps its identifier to the offset of that
        /// identifier's length prefix. If an identifier appears twice, the later offset wins. A
        /// blanked record is indexed under its string of spaces.
        /// </summary>
        private void LoadIndex()
        {
            _cacheFile.Seek(_schemaSize, SeekOrigin.Begin);
            try
            {
                while(true)
                {
                    long entryPosition = _cacheFile.Position;
                    String id = ReadString();
                    // Field values are skipped rather than kept, because the getter reads them
                    // again from this offset.
                    _index[id] = entryPosition;
                    //Read the rest of the data and ignore it--it's already on the disk.
                    for(int index = 0; index < _schemaCount; index++)
                    {
                        ReadString();
                    }
                }
            }
            catch(EndOfStreamException)
            {
            }
        }

        /// <summary>
        /// Reads one length-prefixed UTF-8 string at the current position, in BitConverter's
        /// machine byte order. A zero length yields "" and consumes only the 4 prefix bytes.
        /// </summary>
        private string ReadString()
        {
            // The 250-byte buffer is replaced only when a string is longer than that.
            Byte[] fourBytes = new Byte[250];
            int bytesRead = _cacheFile.Read(fourBytes, 0, 4); //attempt to read the length
            if(bytesRead == 0)
            {
                // The EndOfStreamException is how LoadIndex and the enumerator detect the end of
                // the record area.
                throw new EndOfStreamException();
            }
            Int32 length = BitConverter.ToInt32(fourBytes, 0);
            if(length != 0)
            {
                if (length > fourBytes.Length)
                {
                    fourBytes = new Byte[length];
                }
                bytesRead = _cacheFile.Read(fourBytes, 0, length);
                if(bytesRead == 0)
                {
                    throw new EndOfStreamException();
                }
                return Encoding.UTF8.GetString(fourBytes, 0, length);
            }
            return "";
        }

        /// <summary>
        /// Writes the same format that ReadString reads. For example, "abc" becomes the bytes 03 00
        /// 00 00 on a little-endian machine, followed by 61 62 63.
        /// </summary>
        private void WriteString(String input)
        {
            int length = Encoding.UTF8.GetByteCount(input);
            byte[] stringBytes = new Byte[length];
                        
            Encoding.UTF8.GetBytes(input, 0, input.Length, stringBytes, 0);
            Byte[] lengthBytes = BitConverter.GetBytes(length);
            _cacheFile.Write(lengthBytes, 0, 4);
            _cacheFile.Write(stringBytes, 0, length);
            // Flush(true) pushes every string through to the disk, not just out of the stream's
            // buffer.
            _cacheFile.Flush(true);
        }

        public bool ContainsKey(string key)
        {
            lock (_locker)
            {
                return _index.ContainsKey(key);
            }
        }

        public IEnumerable<string> GetIdentifiers()
        {
            lock(_locker)
            {
                List<string> ids = new List<string>(_index.Keys);
                return ids;
            }
        }

        public IEnumerator<Dictionary<string, string>> GetEnumerator()
        {
            // The enumerator gets its own stream, so iterating never moves _cacheFile's position.
            // The enumerator closes that stream in its Dispose.
            return new CalendarCacheDBStoreEnumerator(File.Open(_cachePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ICalendarCacheSchema GetSchema()
        {
            return _schema;
        }

        public long GetSchemaSize()
        {
            return _schemaSize;
        }

        /// <summary>
        /// Changing the schema drops every stored record, because Clear runs before the new header
        /// is written.
        /// </summary>
        public void SetSchema(ICalendarCacheSchema schema)
        {
            Clear();
            WriteSchema(schema);
            _schema = schema;
        }

        /// <summary>
        /// Rebuilds the schema and records the header's byte size. For example, properties "X-UID"
        /// (5 bytes) and "DTSTART" (7 bytes) give 4 + (4+5) + (4+7) = 24.
        /// </summary>
        private ICalendarCacheSchema ReadSchema()
        {
            byte[] fourBytes = new Byte[50];
            _schemaSize = 0;
            _schemaCount = 0;
            _cacheFile.Seek(0, SeekOrigin.Begin);
            int bytesRead = _cacheFile.Read(fourBytes, 0, 4); //attempt to read the number of entries.
            // An empty file gives an empty schema with size 0, so records would start at offset 0.
            if (bytesRead == 0)
            {
                return new CalendarCacheSchema(new List<string>());
            }
            _schemaCount = BitConverter.ToInt32(fourBytes, 0);
            _schemaSize += 4;
            List<string> schemaList = new List<string>();
            for (int index = 0; index < _schemaCount; ++index)
            {
                bytesRead = _cacheFile.Read(fourBytes, 0, 4); //attempt to read the number of entries.
                if (bytesRead == 0)
                {
                    // A header cut short partway through is treated as having no schema at all.
                    _schemaSize = 0;
                    return new CalendarCacheSchema(new List<string>());
                }
                Int32 length = BitConverter.ToInt32(fourBytes, 0);
                _schemaSize += 4;

                bytesRead = _cacheFile.Read(fourBytes, 0, length);
                if (bytesRead == 0)
                {
                    _schemaSize = 0;
                    return new CalendarCacheSchema(new List<string>());
                }
                _schemaSize += length;
                schemaList.Add(Encoding.UTF8.GetString(fourBytes, 0, length));
            }
            return new CalendarCacheSchema(schemaList);
        }

        /// <summary>
        /// Writes the property names from offset 4 first. It then goes back and writes the count at
        /// offset 0, because the count is only known after the properties have been enumerated.
        /// </summary>
        private void WriteSchema(ICalendarCacheSchema schema)
        {
            IEnumerable<string> properties = schema.GetProperties();
            int propertyCount = 0;
            _schemaSize = 0;
            _cacheFile.Seek(4, SeekOrigin.Begin); //Start after number of fields in schema.
            foreach (string p in properties)
            {
                propertyCount++;
                int byteLength = Encoding.UTF8.GetByteCount(p);
                Byte[] s = new Byte[byteLength];

                Encoding.UTF8.GetBytes(p, 0, p.Length, s, 0);
                Byte[] l = BitConverter.GetBytes(byteLength);
                _cacheFile.Write(l, 0, 4);
                _schemaSize += 4;
                _cacheFile.Write(s, 0, byteLength);
                _schemaSize += byteLength;
                _cacheFile.Flush(true);
            }
            _cacheFile.Seek(0, SeekOrigin.Begin);
            Byte[] numPropertiesBytes = BitConverter.GetBytes(propertyCount);
            _cacheFile.Write(numPropertiesBytes, 0, 4);
            // The resulting _schemaSize is 4 plus the sum of (4 + byte length) over the
            // properties, matching what ReadSchema computes.
            _schemaSize += 4;
            _schemaCount = propertyCount;
            _cacheFile.Flush(true);
        }

        /// <summary>
        /// Truncation removes the header as well. SetSchema and CompressDB call WriteSchema
        /// immediately afterwards to restore it.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _cacheFile.Seek(0, SeekOrigin.Begin);
                _cacheFile.SetLength(0);
                _index.Clear();
            }
            _schemaSize = 0;
            _schemaCount = 0;
        }

        /// <summary>
        /// Overwrites only the identifier's bytes with spaces. The length prefix and field strings
        /// stay on disk until CompressDB rewrites the file. An unknown identifier does nothing.
        /// </summary>
        public void Remove(string identifier)
        {
            lock (_locker)
            {
                if (_index.ContainsKey(identifier))
                {
                    byte[] fourBytes = new byte[4];
                    _cacheFile.Seek(_index[identifier], SeekOrigin.Begin);
                    // This reads the identifier's length prefix, which leaves the position at the
                    // first identifier byte for the overwrite that follows.
                    _cacheFile.Read(fourBytes, 0, 4);
                    int length = BitConverter.ToInt32(fourBytes, 0);
                    byte[] blanks = new byte[length];
                    for(int index = 0; index < length; index++)
                    {
                        blanks[index] = 32; // Ascii space
                    }
                    _cacheFile.Write(blanks, 0, length);
                    _cacheFile.Flush(true);
                    
                    _index.Remove(identifier);
                }
            }
        }

        /// <summary>
        /// Reads every live record into memory first, because the enumeration must finish before
        /// Clear truncates the file. Records are keyed by their "X-UID" field value, so a later
        /// duplicate replaces an earlier one. If "X-UID" is not a schema property, the lookup
        /// throws; in the constructor this leads to the catch path.
        /// </summary>
        public void CompressDB()
        {
            //Copy to compress.
            Dictionary<string, Dictionary<string, string>> uidToObject = new Dictionary<string, Dictionary<string, string>>();
            foreach (Dictionary<string, string> obj in this)
            {
                uidToObject[obj["X-UID"]] = obj;
            }
            ICalendarCacheSchema schema = GetSchema();
            Clear();
            WriteSchema(schema);
            foreach(KeyValuePair<string, Dictionary<string, string>> pair in uidToObject)
            {
                // Each record is appended again through the setter, which also rebuilds _index
                // with the new offsets.
                this[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Getting a key seeks to its stored offset and reads the fields in schema order. An
        /// unknown key gives null.
        /// </summary>
        public Dictionary<string, string> this[string key]
        {
            get
            {
                lock(_locker)
                {
                    if (_index.ContainsKey(key))
                    {
                        long position = _index[key];
                        _cacheFile.Seek(position, SeekOrigin.Begin);
                        // The identifier is read only to move past it to the first field.
                        string id = ReadString();

                        Dictionary<string, string> returnValue = new Dictionary<string, string>();
                        foreach (string fieldName in _schema.GetProperties())
                        {
                            string fieldValue = ReadString();
                            returnValue[fieldName] = fieldValue;
                        }
                        return returnValue;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                lock(_locker)
                {
                    // An existing entry is blanked and a new record is appended, so updating a
                    // record grows the file until the next CompressDB.
                    if (_index.ContainsKey(key))
                    {
                        Remove(key);
                    }
                    _cacheFile.Seek(0, SeekOrigin.End);
                    _index[key] = _cacheFile.Position;

                    WriteString(key);
                    foreach (string property in _schema.GetProperties())
                    {
                        // A property missing from the value is stored as "". Entries in the value
                        // that are not schema properties are not written.
                        string stringValue = (value.ContainsKey(property) ? value[property] : "");
                        WriteString(stringValue);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the file handle and empties the index. Enumerators already created keep their own
        /// handles.
        /// </summary>
        public void Dispose()
        {
            _cacheFile.Close();
            _cacheFile.Dispose();
            _index.Clear();
        }

        //UIDToFileLocation
        private FileStream _cacheFile;
        private string _cachePath;
        /// <summary>
        /// Maps each record identifier to the file offset of that identifier's length prefix.
        /// </summary>
        private Dictionary<String, long> _index;
        private ICalendarCacheSchema _schema;
        /// <summary>
        /// The byte length of the schema header, which is also the offset where the first record
        /// starts.
        /// </summary>
        private long _schemaSize;
        /// <summary>
        /// The number of field strings that follow each record identifier.
        /// </summary>
        private int _schemaCount;
        private ILog _logger;

        /// <summary>
        /// Reads records in sequence on a separate read-only stream, producing a
        /// property-name-to-value dictionary per record. The record identifier itself is not
        /// included in that dictionary.
        /// </summary>
        private class CalendarCacheDBStoreEnumerator : IEnumerator<Dictionary<string, string>>
        {
            public CalendarCacheDBStoreEnumerator(FileStream cacheDBFile, CalendarCacheDBStore dbStore)
            {
                _dbStore = dbStore;
                _cacheFile = cacheDBFile;
                // The stream is positioned after the header, using the store's current schema
                // size.
                _cacheFile.Seek(_dbStore.GetSchemaSize(), SeekOrigin.Begin);
            }

            private string ReadString()
            {
                Byte[] fourBytes = new Byte[250];
                int bytesRead = _cacheFile.Read(fourBytes, 0, 4); //attempt to read the length
                if (bytesRead == 0)
                {
                    throw new EndOfStreamException();
                }
                Int32 length = BitConverter.ToInt32(fourBytes, 0);
                if (length != 0)
                {
                    if (length > fourBytes.Length)
                    {
                        fourBytes = new Byte[length];
                    }
                    bytesRead = _cacheFile.Read(fourBytes, 0, length);
                    if (bytesRead == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    return Encoding.UTF8.GetString(fourBytes, 0, length);
                }
                return "";
            }

            /// <summary>
            /// Returns the next record whose identifier is not blank, skipping records that Remove
            /// has blanked. At the end of the file it returns null.
            /// </summary>
            private Dictionary<string, string> ReadNext()
            {
                try
                {
                    string key;
                    Dictionary<string, string> returnValue;
                    do
                    {
                        key = ReadString();
                        // ToDictionary reads one string per property in schema order, which
                        // matches the order in which the setter wrote them.
                        returnValue = _dbStore.GetSchema().GetProperties().ToDictionary(key_ => key_, key_ => ReadString());
                    } while (string.IsNullOrWhiteSpace(key));

                    return returnValue;
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
            }

            public void Dispose()
            {
                _cacheFile.Close();
                _cacheFile.Dispose();
            }

            /// <summary>
            /// Returns false at end of file. It also returns false on any other read error, in
            /// which case Current keeps its previous value.
            /// </summary>
            public bool MoveNext()
            {
                try
                {
                    _current = ReadNext();
                }
                catch
                {
                    return false;
                }
                return _current != null;
            }

            /// <summary>
            /// Rewinding only seeks back to the end of the header and does not clear Current.
            /// </summary>
            public void Reset()
            {
                _cacheFile.Seek(_dbStore.GetSchemaSize(), SeekOrigin.Begin);
            }

            public Dictionary<string, string> Current
            {
                get
                {
                    return _current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            private readonly FileStream _cacheFile;
            private readonly CalendarCacheDBStore _dbStore;
            private Dictionary<string, string> _current;
        }
    }
}
