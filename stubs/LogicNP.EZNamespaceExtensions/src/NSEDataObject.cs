// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the data
// object of drags, drops and the clipboard. Written from the callers in 001, not from the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LogicNP.EZNamespaceExtensions
{
    /// <summary>
    /// A Windows Forms data object with the shell's extras: the items it was made from (Children),
    /// virtual files (file descriptors plus their contents, pulled one by one by the drop target) and
    /// the effect the drop target reports back (PerformedDropEffect).
    /// </summary>
    public class NSEDataObject : DataObject
    {
        private readonly List<KeyValuePair<FileDescriptor, Func<Stream>>> _virtualFiles =
            new List<KeyValuePair<FileDescriptor, Func<Stream>>>();

        /// <summary>The folder items the data object was made from (empty when it comes from elsewhere).</summary>
        public NSEItem[] Children { get; set; }

        /// <summary>True once the source said its items can be pulled as virtual files.</summary>
        public bool HasFileData { get; private set; }

        /// <summary>What the drop target did: None (refused), Copy or Move.</summary>
        public DragDropEffects PerformedDropEffect { get; set; }

        public void SetHasFileData()
        {
            HasFileData = true;
        }

        /// <summary>Offers a virtual file, as a mail program does with an attachment dragged out of it.</summary>
        public void AddVirtualFile(FileDescriptor descriptor, Func<Stream> content)
        {
            _virtualFiles.Add(new KeyValuePair<FileDescriptor, Func<Stream>>(descriptor, content));
        }

        /// <summary>
        /// The virtual files on offer: those added, else the source items' descriptors when the source
        /// set file data; null when there are none.
        /// </summary>
        public FileDescriptor[] GetFileDescriptors()
        {
            if (_virtualFiles.Count > 0)
            {
                return _virtualFiles.Select(f => f.Key).ToArray();
            }

            if (HasFileData && Children != null && Children.Length > 0)
            {
                return Children.Select(c => c.GetFileDescriptor()).ToArray();
            }

            return null;
        }

        /// <summary>The content of virtual file index, as a Stream.</summary>
        public object GetFileContent(int index)
        {
            if (_virtualFiles.Count > 0)
            {
                return _virtualFiles[index].Value();
            }

            if (HasFileData && Children != null && index < Children.Length)
            {
                return Children[index].GetStream();
            }

            return null;
        }

        /// <summary>True when the drop target took the data.</summary>
        public bool DidValidDrop()
        {
            return PerformedDropEffect != DragDropEffects.None;
        }

        /// <summary>True when the target moved the data and left deleting the originals to the source.</summary>
        public bool ShouldDeleteSource()
        {
            return PerformedDropEffect == DragDropEffects.Move;
        }
    }
}
