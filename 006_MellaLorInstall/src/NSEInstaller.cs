using System;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using MellaLor.Utilities.NamespaceExtensions;

namespace MellaLor.Install
{
	/// <summary>
	/// Creates and removes the Explorer shortcuts to the namespace extension roots. A shortcut is a
	/// folder on the user's desktop named "label.{CLSID}", which Explorer shows as a junction to the
	/// extension under the label. Shortcuts are created for the roots whose extension is registered
	/// (HKCR\CLSID\{guid}); removal covers both roots.
	/// </summary>
	public static class NSEInstaller
	{
		private static readonly string[] s_rootFolderGuids = { Constants.WorkbenchRootFolderGuid, Constants.OrionRootFolderGuid };

		/// <summary>
		/// Context of the installer that runs the commands; messages also go to its log when set.
		/// </summary>
		public static InstallContext Context { get; set; }

		public static void CreateNSEShortcuts(string nseLabel)
		{
			foreach (var guid in s_rootFolderGuids)
			{
				if (!IsRegistered(guid))
				{
					Log("Namespace extension {{{0}}} is not registered; no shortcut created.", guid);
					continue;
				}

				var shortcut = ShortcutPath(nseLabel, guid);
				Directory.CreateDirectory(shortcut);
				Log("Created shortcut {0}", shortcut);
			}
		}

		public static void DeleteNSEShortcuts(string nseLabel)
		{
			foreach (var guid in s_rootFolderGuids)
			{
				var shortcut = ShortcutPath(nseLabel, guid);
				if (Directory.Exists(shortcut))
				{
					Directory.Delete(shortcut, true);
					Log("Deleted shortcut {0}", shortcut);
				}
			}
		}

		private static bool IsRegistered(string guid)
		{
			using (var key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + guid + "}"))
			{
				return key != null;
			}
		}

		/// <summary>
		/// The label names the shortcut, so it is required.
		/// </summary>
		private static string ShortcutPath(string nseLabel, string guid)
		{
			if (string.IsNullOrEmpty(nseLabel))
			{
				throw new ArgumentException("The NseLabel parameter is required.", "nseLabel");
			}

			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), nseLabel + ".{" + guid + "}");
		}

		private static void Log(string format, params object[] args)
		{
			var message = string.Format(format, args);
			IOHelper.Log.WriteLine(message);
			if (Context != null)
			{
				Context.LogMessage(message);
			}
		}
	}
}
