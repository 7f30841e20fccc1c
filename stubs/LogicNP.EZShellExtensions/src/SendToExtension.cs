// Plain stand-in for the LogicNP EZShellExtensions host library, which can't be had here: the base of a
// Send To entry (a drop handler behind a file in the user's SendTo folder). Written from the callers in
// 002/004, not from the vendor's code.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions
{
    /// <summary>The caption of a Send To entry, put on the extension class.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SendToDescriptionAttribute : Attribute
    {
        public SendToDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    /// <summary>Arguments of a drag over or a drop on a Send To entry.</summary>
    public class DragDropEventArgs : EventArgs
    {
        public DragDropEventArgs(int keyState)
        {
            KeyState = keyState;
        }

        public int KeyState { get; private set; }
    }

    /// <summary>
    /// A Send To entry. Explorer drops the selected files on it: DragEnter then Drop, each with the
    /// data object; the extension sees the paths in Files.
    /// </summary>
    public abstract class SendToExtension
    {
        /// <summary>The full paths of the files sent.</summary>
        protected string[] Files { get; private set; }

        protected virtual DragDropEffects OnDragEnter(DragDropEventArgs e)
        {
            return DragDropEffects.Copy;
        }

        protected virtual DragDropEffects OnDragDrop(DragDropEventArgs e)
        {
            return DragDropEffects.None;
        }

        /// <summary>Explorer's drag over the entry; the answer says whether it accepts the files.</summary>
        public DragDropEffects DragEnter(IDataObject data, int keyState)
        {
            Files = FilesOf(data);
            return OnDragEnter(new DragDropEventArgs(keyState));
        }

        /// <summary>Explorer's drop of the files on the entry.</summary>
        public DragDropEffects Drop(IDataObject data, int keyState)
        {
            Files = FilesOf(data);
            return OnDragDrop(new DragDropEventArgs(keyState));
        }

        /// <summary>The caption of the entry, from the class's SendToDescription attribute.</summary>
        public static string GetDescription(Type type)
        {
            var attribute = type.GetCustomAttributes(typeof(SendToDescriptionAttribute), true).OfType<SendToDescriptionAttribute>().FirstOrDefault();
            return attribute != null ? attribute.Description : type.Name;
        }

        /// <summary>
        /// Registers the class as the drop handler of the file type ".&lt;class name&gt;" and puts an
        /// empty "&lt;caption&gt;.&lt;class name&gt;" file in the user's SendTo folder (when there is one).
        /// </summary>
        public static void RegisterExtension(Type type)
        {
            var description = GetDescription(type);
            ShellExtensionRegistry.RegisterClass(type, description);

            using (var extension = Registry.ClassesRoot.CreateSubKey("." + type.Name))
            {
                extension.SetValue(string.Empty, type.FullName);
            }

            using (var progId = Registry.ClassesRoot.CreateSubKey(type.FullName))
            {
                progId.SetValue(string.Empty, description);
                progId.SetValue("NeverShowExt", string.Empty);
                using (var dropHandler = progId.CreateSubKey(@"shellex\DropHandler"))
                {
                    dropHandler.SetValue(string.Empty, type.GUID.ToString("B"));
                }
            }

            var sendTo = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
            if (!string.IsNullOrEmpty(sendTo) && Directory.Exists(sendTo))
            {
                File.WriteAllBytes(Path.Combine(sendTo, description + "." + type.Name), new byte[0]);
            }
        }

        /// <summary>The icon shown for the entry: an icon of the file (a negative index is a resource id).</summary>
        public static void RegisterDefaultIcon(Type type, string iconFile, int iconIndex)
        {
            using (var icon = Registry.ClassesRoot.CreateSubKey(type.FullName + @"\DefaultIcon"))
            {
                icon.SetValue(string.Empty, iconFile + "," + iconIndex);
            }
        }

        /// <summary>Removes what RegisterExtension wrote, including every "*.&lt;class name&gt;" SendTo file.</summary>
        public static void UnRegisterExtension(Type type)
        {
            var sendTo = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
            if (!string.IsNullOrEmpty(sendTo) && Directory.Exists(sendTo))
            {
                foreach (var file in Directory.GetFiles(sendTo, "*." + type.Name))
                {
                    File.Delete(file);
                }
            }

            Registry.ClassesRoot.DeleteSubKeyTree(type.FullName, false);
            Registry.ClassesRoot.DeleteSubKeyTree("." + type.Name, false);
            ShellExtensionRegistry.UnregisterClass(type);
        }

        private static string[] FilesOf(IDataObject data)
        {
            return (data != null ? data.GetData(DataFormats.FileDrop) as string[] : null) ?? new string[0];
        }
    }
}
