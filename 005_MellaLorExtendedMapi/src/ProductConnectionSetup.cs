using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MellaLor.ExtendedMapi.Business.Folders;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.Utilities.ElvoLix.Notifications;
using logger = MellaLor.Utilities.Context;
using log4net;
using log4net.Config;
using log4net.Util;
using System.Diagnostics;
using MellaLor.Utilities;

namespace MellaLor.ExtendedMapi
{
    public partial class ProductConnection
    {
        #region Setup

        private void SetupLogging()
        {
            /*
             *  Setup log4net logging
             */
            var thisDomain = AppDomain.CurrentDomain;
            // Unhandled exceptions anywhere in the host AppDomain are logged here, not only those
            // from this library.
            thisDomain.UnhandledException += MapiUnhandledExceptionHandler;
            thisDomain.AssemblyResolve += AssemblyResolveEventHandler;

            // When hosted under the add-in's domain the shared logging context is left alone;
            // otherwise it is pointed at this logger.
            bool isRunUnderOutlook = thisDomain.FriendlyName.StartsWith("MellaLor.Outlook2007");

            // The config is read from the folder of this assembly's CodeBase, not from the host
            // process's folder.
            var log4netConfigPath = new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Mapi.Log4net.config"));
            // Must be set before Configure so the config can use the process name in its patterns.
            GlobalContext.Properties["pname"] = Process.GetCurrentProcess().ProcessName;
            XmlConfigurator.Configure(log4netConfigPath);
            Logger = LogManager.GetLogger("ExtendedMapi");
            CommonUtils.LogCoreVersionInfo(Logger);

            if (!isRunUnderOutlook)
            {
                logger.Current.Logger = Logger;
            }
        }

        private static void MapiUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Logger.Error("MapiUnhandledExceptionHandler", args.ExceptionObject as Exception);
        }

        /// <summary>
        /// Loads unresolved dependencies by short name from this assembly's folder; returns null so
        /// normal failure follows when no file exists there.
        /// </summary>
        private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly result = null;
            try
            {
                var shortName = args.Name.Split(',')[0];
                var assemblyFileName = shortName + ".dll";
                var containingFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var absolutePath = Path.Combine(containingFolderPath, assemblyFileName);
                if (File.Exists(absolutePath))
                {
                    result = Assembly.LoadFrom(absolutePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to resolve assembly.", ex);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Called by the reminder folder to gather caches from every calendar folder currently
        /// attached.
        /// </summary>
        private IEnumerable<Cache> GetFolderCaches()
        {
            _locker.EnterReadLock();  // this isn't always passed into a write lock, so we have to ensure we are protected here
            var result = _folders.Where(f => f.GetFolderType() == SpecialFolderType.Calendar)
                                    .Select(f => ((CalendarFolder)f).GetCache())
                                    .ToList();
            _locker.ExitReadLock();
            return result;
        }
    }
}
