/*
 * Holds one attachment of a calendar item as a list of MAPI properties plus fields derived from
 * them, and keeps its content in a local file named by a new GUID under the Outlook data folder.
 * SetValuesFromProps and Update keep FileName, Extension and LastModifiedProp in step with the
 * list, while WriteContentsToGuidFile moves the content to a GUID file and points
 * PR_ATTACH_LONG_PATHNAME at it. Read, write and delete errors in the file helpers are caught, so
 * callers get null contents or an unchanged path instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;

namespace MellaLor.ExtendedMapi.Business
{
    public class AttachmentItem
    {
        private List<Property> _attachmentProperties = new List<Property>();
        private string _fileName;

        public uint AttachmentNumber { get; set; }
        public uint SubAttachmentNumber { get; set; }
        /// <summary>
        /// The getter returns a copy as an array, so edits to that array do not reach the item; the
        /// setter replaces every entry.
        /// </summary>
        public Property[] AttachmentProperties 
        { 
            get
            {
                return _attachmentProperties.ToArray();
            }
            set
            {
                _attachmentProperties.Clear();
                _attachmentProperties.AddRange(value);
            }
        }

        public Property LastModifiedProp { get; set; }
        public string GuidPathFileName { get; set; }
        public bool CreateOrUpdateAttachmentWasCalled { get; set; }
        public string URL { get; set; }
        public string Extension { get; set; }

        public string FileName
        {
            get
            { 
                try
                {
                    // A value set through the setter wins; otherwise the long file name property
                    // is read. When that property is missing, FirstOrDefault yields null, the
                    // exception from reading its Value lands in the empty catch, and the getter
                    // returns an empty string.
                    if (string.IsNullOrEmpty(_fileName))
                    {
                        return
                            AttachmentProperties.FirstOrDefault(
                                item => item.Identifier == PropertyIDs.PR_ATTACH_LONG_FILENAME_W).Value.ToString();
                    }
                }
                catch {}
                return _fileName ?? string.Empty;
            }
            set
            {
                _fileName = value;
            }
        }

        public string DisplayName
        {
            get
            {
                // The comparison ignores case, so ".MSG" counts too; a null Extension never
                // matches and the plain FileName is returned. For .msg attachments the Extension
                // string is passed to the TrimEnd extension from the utilities namespace.
                if (!".msg".Equals(Extension,StringComparison.InvariantCultureIgnoreCase))
                {
                    return FileName;
                }
                var fileName = FileName.TrimEnd(Extension);
                return fileName;
            }
        }

        public void SetValuesFromProps(Property[] props = null)
        {
            // Called with no argument it re-reads the current list, as Update and the property
            // generator do after changing it. A missing filename or extension property keeps the
            // old value, but LastModifiedProp becomes null when its property is absent.
            if (props != null)
            {
                AttachmentProperties = props;
            }

            var filenameProp = AttachmentProperties.FirstOrDefault(item => item.Identifier == PropertyIDs.PR_ATTACH_LONG_FILENAME_W);
            if (filenameProp != null) FileName = filenameProp.Value.ToString();

            var ext = AttachmentProperties.FirstOrDefault(
                    item => item.Identifier == PropertyIDs.PR_ATTACH_EXTENSION);
            if (ext != null)
            {
                Extension = ext.Value.ToString();
            }
            try
            {
                var modifiedDate = AttachmentProperties.FirstOrDefault(item => item.Identifier == PropertyIDs.PR_LAST_MODIFICATION_TIME);
                LastModifiedProp = modifiedDate;
            }
            catch { }
        }

        public void WriteContentsToGuidFile(string sFileName, byte[] contents = null, bool newFile = false)
        {
            var ext = Extension ?? ".txt";
            string sOldGuidPathFileName = "";

            // With newFile an existing GUID path is reused; without it a fresh path is always
            // made, and the old one is kept only as a fallback source. Extension defaults to .txt
            // only when it is null.
            if (newFile)
            {
                GuidPathFileName = string.IsNullOrEmpty(GuidPathFileName) ? Path.Combine(FolderLocations.OutlookDataFolder(), Guid.NewGuid().ToString() + ext) : GuidPathFileName;
            }
            else
            {
                sOldGuidPathFileName = GuidPathFileName;
                GuidPathFileName = Path.Combine(FolderLocations.OutlookDataFolder(), Guid.NewGuid().ToString()+ext);
            }

            // Removing before adding keeps exactly one long-path property, pointing at the current
            // GUID file.
            _attachmentProperties.RemoveAll(p =>
                                                                  p.Identifier.Equals(PropertyIDs.PR_ATTACH_LONG_PATHNAME));
            _attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACH_LONG_PATHNAME).Clone(GuidPathFileName));

            if (contents == null)
            {
                // The length check runs only when newFile is false; then an empty sFileName file
                // means the content is read from the previous GUID file instead.
                contents = !newFile && new FileInfo(sFileName).Length == 0
                               ? ReadBinaryFromFile(sOldGuidPathFileName)
                               : ReadBinaryFromFile(sFileName);
            }
            WriteContentToFile(GuidPathFileName, contents);
        }

        public void Update(AttachmentItem newItem)
        {
            // Only properties this item already has are overwritten, each by a clone carrying the
            // new value; identifiers present only in newItem are not added.
            newItem.AttachmentProperties.ToList().ForEach(item =>
            {
                var oldIndex = _attachmentProperties.FindIndex(property => property.Identifier == item.Identifier);
                if (oldIndex >= 0) _attachmentProperties[oldIndex] = _attachmentProperties[oldIndex].Clone(item.Value);
            });
            SetValuesFromProps();
        }

        public byte[] ReadBinaryFromFile(string sFile = null)
        {
            // Null or empty means the item's own GUID file. FileShare.ReadWrite lets the read
            // proceed while another handle has the file open; any failure returns null.
            sFile = string.IsNullOrEmpty(sFile) ? GuidPathFileName : sFile;
            byte[] contents = null;
            try
            {
                using (var file = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var ms = new MemoryStream())
                {
                    file.CopyTo(ms);
                    contents = ms.ToArray();
                }
            }
            catch {}
            return contents;
        }

        public void DeleteGuidFile()
        {
            try
            {
                File.Delete(GuidPathFileName);
                GuidPathFileName = "";
            }
            catch (Exception)
            {
            }
        }

        public void WriteContentToFile(string sGuidPathFileName, byte[] dBytes)
        {
            try
            {
                //overide the file

                FileStream stream = new FileStream(sGuidPathFileName, FileMode.Create);

                // FileMode.Create truncates an existing file, and disposing the writer also closes
                // the stream.
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(dBytes);
                    writer.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
