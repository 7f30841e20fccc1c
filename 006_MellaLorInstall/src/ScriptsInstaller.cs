using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;

namespace MellaLor.Install
{

	[RunInstaller(true)]
	public class ScriptsInstaller : Installer
	{
		#region Class Variables
		private IContainer components = null;
		#endregion

		public ScriptsInstaller()
		{
			BindErrorLogging();

			// Committed is raised after Commit finishes, so the launch follows the commit
			// commands.
			Committed += ScriptsInstaller_Committed;
			InitializeComponent();

			//Set Context for NSE Installer to default context of our installer
			NSEInstaller.Context = Context;
		}

		#region Error Handling
		private static void BindErrorLogging()
		{
			AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainOnUnhandledException;
		}

		private static void OnCurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			IOHelper.Log.WriteLine("Unhandled Exception: {0}", e.ExceptionObject);
		}
		#endregion

		private void ScriptsInstaller_Committed(object sender, InstallEventArgs e)
		{
			//optional launch of the tray application.
			try
			{
				// Only the key's presence counts; its value is never read.
				if (Context.Parameters.ContainsKey("LaunchComponents"))
				{
					// The tray application starts with the install folder as its working
					// directory.
					Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
					Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MellaLor.SysTray.exe");
				}
			}
			catch (Exception) { }

		}

		public override void Install(IDictionary stateSaver)
		{
			try
			{
				base.Install(stateSaver);

				IOHelper.Log.WriteLine("starting Install in assembly {0}", Assembly.GetExecutingAssembly().GetName().FullName);
				IOHelper.Log.WriteLine("Installing with Version: " + Assembly.GetExecutingAssembly().GetName().Version);

				DoCommands(ProcessStates.Install);
			}
			catch (Exception ex)
			{
				// A failing log write must not replace the original exception.
				try { IOHelper.Log.WriteLine("Error In Install: {0}", ex); }
				catch { }

				// Rethrowing fails the setup, so the installer rolls back.
				throw;
			}
		}

		public override void Rollback(IDictionary stateSaver)
		{
			try
			{
				IOHelper.Log.WriteLine("starting Rollback in assembly {0}", Assembly.GetExecutingAssembly().GetName().FullName);
				IOHelper.Log.WriteLine("Rollback with Version: " + Assembly.GetExecutingAssembly().GetName().Version);

				base.Rollback(stateSaver);

				DoCommands(ProcessStates.Rollback);

				IOHelper.Log.WriteLine("finished Rollback");
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so a rollback step never stops the rest of
				// the rollback.
				try { IOHelper.Log.WriteLine("Error In Rollback: {0}", ex); }
				catch { }
			}
		}

		/// <summary>
		/// Do the Commands for the given process.
		/// </summary>
		/// <remarks>
		/// several keys are not required for the process but are just logged
		///		such as: logfile, action, assemblypath, installtype
		///		the foreach skips these keys without a warning; other unknown keys are logged as warnings.
		///		a known command that is not processed by the switch statement throws an error.
		/// </remarks>
		private void DoCommands(ProcessStates processState)
		{
			// Registered before any command runs, so libraries needed by NSEInstaller resolve from
			// this assembly's folder.
			AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;

			// Enum.TryParse ignores case because the installer's parameter dictionary hands keys
			// back in lower case.
			foreach (string key in Context.Parameters.Keys)
			{
				CommandKeys command;
				if (Enum.TryParse(key, true, out command) == false)
				{
					// This check is case-sensitive, so a key is skipped silently only if its
					// casing matches an entry here.
					List<string> ignoreCommands = new List<string> { "logfile", "action", "assemblypath", "installtype", "NseLabel" };
					if (ignoreCommands.Contains(key) == false)
						IOHelper.Log.WriteLine("WARNING Unknown Command:{0}", key);

					continue;
				}

				IOHelper.Log.WriteLine("ScriptsInstaller ({0}) Starting Command: {1}", processState, command);

				switch (command)
				{
					case CommandKeys.CreateShortcuts:
						NSEInstaller.CreateNSEShortcuts(Context.Parameters["NseLabel"]);
						break;
					case CommandKeys.DeleteShortcuts:
						NSEInstaller.DeleteNSEShortcuts(Context.Parameters["NseLabel"]);
						break;
					default:
						// Any CommandKeys member without a case lands here. Install and Commit
						// rethrow it, while Rollback and Uninstall only log it.
						throw new Exception("Unhandled command key:" + command);
				}

				IOHelper.Log.WriteLine("Processed Command:" + command + "with value: " + Context.Parameters[key]);
			}
		}


		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				base.Uninstall(savedState);

				IOHelper.Log.WriteLine("starting Uninstall in assembly {0}", Assembly.GetExecutingAssembly().GetName().FullName);
				IOHelper.Log.WriteLine("Uninstalling with Version: " + Assembly.GetExecutingAssembly().GetName().Version);

				DoCommands(ProcessStates.UnInstall);
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so uninstall always continues.
				try { IOHelper.Log.WriteLine("Error In Uninstall: {0}", ex); }
				catch { }
			}
		}

		public override void Commit(IDictionary stateSaver)
		{
			try
			{
				IOHelper.Log.WriteLine("starting Commit in assembly {0}", Assembly.GetExecutingAssembly().GetName().FullName);
				IOHelper.Log.WriteLine("Commit with Version: " + Assembly.GetExecutingAssembly().GetName().Version);

				base.Commit(stateSaver);

				DoCommands(ProcessStates.Commit);

				IOHelper.Log.WriteLine("finished Commit");
			}
			catch (Exception ex)
			{
				try { IOHelper.Log.WriteLine("Error In Commit: {0}", ex); }
				catch { }

				throw;
			}
		}

		/// <summary>
		/// Resolves libraries that fail to load during Install, Rollback and Commit.
		/// </summary>
		/// <remarks>
		/// This assembly resolution function is called anytime a DLL cannot be found.
		/// It looks for the DLL in the folder of the executing assembly.
		/// </remarks>
		private static Assembly MyResolveEventHandler(object sender, ResolveEventArgs e)
		{
			Assembly result = null;

			string dllName = e.Name.Split(',')[0] + ".dll";
			string evaLocation = Path.GetDirectoryName((Assembly.GetExecutingAssembly().Location));
			string newDllPath = Path.Combine(evaLocation, dllName);
			try
			{
				// A missing file or a failed load yields null, so the runtime reports its usual
				// load error.
				if (File.Exists(newDllPath))
					result = Assembly.LoadFrom(newDllPath);
			}
			catch (Exception)
			{ /*intentional squelch*/ }

			if (result != null) return result;

			return null;
		}
		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
