using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MellaLor.SysTray.UI;

namespace MellaLor.SysTray.BusinessLogic.QBServiceAccessor
{
    public class QBServiceAccessor
    {
        public readonly string sQBServiceName = "MellaLor.QuickBooksApp";

        private bool _startedHelper;
        // The copy started here: under Mono it runs as mono, which the name lookup does not find.
        private Process _startedProcess;

        public QBServiceAccessor()
        {
        }

        /// <summary>
        /// Runs on the finalizer thread when the accessor is collected, so a helper started by
        /// this accessor does not outlive it.
        /// </summary>
        ~QBServiceAccessor()
        {
            if (!_startedHelper)
            {
                return;
            }
            try
            {
                KillMonitoredProcess();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Loads the QB Service.
        /// Can be called by the splash screen to ensure the QBServiceMnager
        /// is running before calling setup (Subscription_SetUp).
        /// </summary>
        public void LoadQBManager()
        {
            // Errors are ignored here because LoadQBService has already logged them.
            try
            {
                LoadQBService();
            }
            catch (Exception) { }
        }
        private Process LoadQBService()
        {
            try
            {
                // A running instance is reused before starting a new one, so normally only one
                // copy exists.
                return GetProcessByName() ?? StartProcess();
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Exception thrown while starting QuickBooksService.", ex);
                return null;
            }
        }

        private Process StartProcess()
        {
            var monitoredProcess = FullProcessPath();

            var lastStartedProcess = _startedProcess = Process.Start(monitoredProcess);

            if (lastStartedProcess != null)
            {
                _startedHelper = true;
                Program.Logger.InfoFormat("Starting Process {0}, ID: {1}.",
                    lastStartedProcess.ProcessName, lastStartedProcess.Id);
            }

            return lastStartedProcess;
        }

        /// <summary>
        /// The helper exe must sit beside this assembly, e.g. &lt;install
        /// dir&gt;\MellaLor.QuickBooksApp.exe.
        /// </summary>
        private string FullProcessPath()
        {
             string app_path = Assembly.GetExecutingAssembly().Location;

             string aAppath = Path.GetDirectoryName(app_path);

            //MellaLor.QuickBooksApp.exe
             string fileName = sQBServiceName + ".exe";

            return Path.Combine(aAppath, fileName);
        }

        private Process GetProcessByName()
        {
            // GetProcessesByName expects the name without ".exe".
            var allProcesses = Process.GetProcessesByName(sQBServiceName);

            if (allProcesses.Length == 0)
            {
                return _startedProcess != null && !_startedProcess.HasExited ? _startedProcess : null;
            }
            if (allProcesses.Length == 1)
            {
                return allProcesses[0];
            }

            Program.Logger.InfoFormat("Process Monitoring. There are {0} instances of {1}. Only expected 1 instance.", allProcesses.Length, sQBServiceName);

            // With several instances only the first found is returned, so other copies are neither
            // reused nor killed.
            return allProcesses[0];
        }

        public void KillMonitoredProcess()
        {
            // kill the MellaLor.QuickBooksApp.exe
            var oMonitoredProcess = GetProcessByName();
            if (oMonitoredProcess != null)
            {
                Program.Logger.InfoFormat("Killing Process: {0}.", sQBServiceName);

                oMonitoredProcess.Kill();

            }
        }
    }
}
