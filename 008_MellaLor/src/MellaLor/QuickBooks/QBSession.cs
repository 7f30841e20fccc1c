/*
 * Opens and closes a desktop QuickBooks connection and session through the QBFC session manager,
 * and gives callers a facade bound to that manager. LoadQBSession must run first. It may restart
 * QuickBooks after asking the user, opens the connection, and retries BeginSession while one COM
 * error persists. It then records the QuickBooks version and reads host capabilities into
 * QBAppProperties before raising SessionEstablished. The sessionBegun and connectionOpen flags
 * record how far setup got, so the failure path and CloseQBSession undo only the steps that
 * succeeded.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using MellaLor.QuickBooks.Extensions;
using MellaLor.Utilities.Registry;
using QBFC13Lib;

namespace MellaLor.QuickBooks
{
    public class QBSession
    {
        /// <summary>
        /// Last installed product reported by the registry; its Path is the executable that is
        /// looked for, killed and relaunched.
        /// </summary>
        private QuickBooksProductInfo _qbProductInfo;
        /// <summary>
        /// Set only after BeginSession succeeds, so cleanup calls EndSession only for a session
        /// that exists.
        /// </summary>
        private bool sessionBegun;
        /// <summary>
        /// Set only after OpenConnection2 returns; cleanup closes the connection only when this is
        /// true.
        /// </summary>
        private bool connectionOpen;
        private QBSessionManager sessionManager;
        private QBFacade _qbFacade;
        /// <summary>
        /// Fixed recovery ID written to the session manager after each successful load.
        /// </summary>
        private static string errorRecovId = "{E56953F9-23F1-4444-8716-84C8C92A8952}";

        public QBFacade QbFacade
        {
            get
            {
                // Built lazily on the current manager. LoadQBSession and CloseQBSession reset it
                // to null, so a new manager gets a new facade. Reading it before any load passes a
                // null manager.
                if (_qbFacade == null)
                {
                    _qbFacade = new QBFacade(sessionManager, Logger, nameDisplayFormat);
                }
                return _qbFacade;
            }
        }

        public string Version { get; set; }

        #region event handlers

        // Session Ended Event
        public delegate void SessionEndedDelegate();
        public event SessionEndedDelegate SessionEnded;
        public void OnSessionEnded()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call can't leave a null to invoke.
            SessionEndedDelegate sEnd = SessionEnded;
            if (sEnd != null)
            {
                sEnd(); //raises the event
            }
        }

        // Session Established Event
        public delegate void SessionEstablishedDelegate();
        public event SessionEstablishedDelegate SessionEstablished;
        public void OnSessionEstablished()
        {
            SessionEstablishedDelegate sEstab = SessionEstablished;
            if (sEstab != null)
            {
                sEstab(); //raises the event
            }
        }

        #endregion event handlers

        /// <summary>
        /// Static, so the logger from the most recent constructor call is shared by every instance.
        /// </summary>
        public static ILog Logger { get; private set; }

        public QBSession(ILog logger)
        {
            Logger = logger;
            // When several products are installed, the last one listed is used; if none is
            // installed the constructor throws.
            _qbProductInfo = QuickBooksRegistry.GetInstalledProducts().LastOrDefault();
            if (_qbProductInfo == null)
            {
                throw new InvalidOperationException("No installed QuickBooks found.");
            }
            logger.InfoFormat("Product name: {0}, version: {1}", _qbProductInfo.Name, _qbProductInfo.Version);
         }

        public static string GetCompanyFile()
        {
            // The stored path that LoadQBSession compares, ignoring case, with the file it is
            // asked to open.
            return QuickBooksRegistry.GetQBInfoFromRegistry("CompanyFile");
        }

        public static void SaveCompanyFile(string sFilename)
        {
            QuickBooksRegistry.SetQBInfoInRegistry("CompanyFile", sFilename);
        }

        public CustomerNameDisplayFormat nameDisplayFormat { get; set; }

        public void SetNameDisplayFormat(string format)
        {
            CustomerNameDisplayFormat enumFormat;
            // Parsing ignores case, so any capitalisation of a member name matches. Null, empty or
            // unknown text falls back to PrefixFirstMiddleLastSuffix.
            if (!Enum.TryParse(format, true, out enumFormat))
            {
                enumFormat = CustomerNameDisplayFormat.PrefixFirstMiddleLastSuffix;
            }
            nameDisplayFormat = enumFormat;
        }

        /// <summary>
        /// Initializes the session manager and Opens a new session with the QuickBooks.
        /// </summary>
        /// <returns>indicates whether the session has been successfully established.</returns>
        public bool LoadQBSession(string filename)
        {
            try
            {
                // A null or empty name returns false without touching QuickBooks; any other
                // failure is logged, cleaned up and rethrown.
                if (string.IsNullOrEmpty(filename))
                {
                    Logger.Warn("Company file was not specified.");
                    return false;
                }
                Logger.Info("Begin LoadQBSession.");
                var oldCompanyFile = GetCompanyFile();
                // If the company file differs from the stored one, the accepted flag is cleared,
                // which forces the QuickBooks restart below.
                if (!string.Equals(oldCompanyFile, filename, StringComparison.InvariantCultureIgnoreCase))  
                {
                    SetCertificateAccepted(false);
                }
                if (!GetCertificateAccepted())
                {
                    // Loading continues whether or not QuickBooks was restarted; whether the
                    // session opens below decides success.
                    LaunchQBAsAdmin();
                }
                sessionManager = new QBSessionManager();
                _qbFacade = null; // the facade is built again on the new manager
                Logger.Info("QuickBooks SessionManager created.");
               
                // Auth flags are set to the combined value 6, personal data is marked as not
                // needed, and unattended mode is required, all before the connection opens.
                sessionManager.QBAuthPreferences.PutAuthFlags(2 + 4);
                sessionManager.QBAuthPreferences.PutPersonalDataPref(ENPersonalDataPrefType.pdptNotNeeded);
                sessionManager.QBAuthPreferences.PutUnattendedModePref(ENUnattendedModePrefType.umptRequired);
                // A local desktop connection. connectionOpen is set only after this returns, so a
                // throw here leaves nothing to close.
                sessionManager.OpenConnection2("FCQB", "Firm Central QuickBooks Integration", ENConnectionType.ctLocalQBD);
                Logger.Info("Connection opened.");
                connectionOpen = true;
               
                Logger.InfoFormat("Begin session with company file: {0}", filename);

                do
                {
                    try
                    {
                        // omDontCare opens the session in whatever file mode QuickBooks already
                        // uses.
                        sessionManager.BeginSession(filename, ENOpenMode.omDontCare);
                        sessionBegun = true;
                    }

                    catch (COMException cid)
                    {
                        // Only this one COM error code is retried, every 2 seconds with no limit
                        // on attempts. Any other COM error, or any other exception type, leaves
                        // the loop and reaches the outer catch.
                        if (cid.ErrorCode == -2147220460)
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            throw;
                        }

                    }
                }
                while (!sessionBegun);

                short majorV, minorV, buildV;
                ENReleaseLevel relLev;
                string releId = "";
                sessionManager.GetVersion(out majorV, out minorV, out relLev, out buildV);

                // The release level becomes a suffix on the minor number: alpha or pre-alpha gives
                // a, beta gives b, and anything else gives nothing. For example, version 13, 0,
                // beta, build 5 becomes 13.0b.5.
                if (relLev == ENReleaseLevel.rlPreAlpha || relLev == ENReleaseLevel.rlAlpha)
                {
                    releId = "a";
                }
                else if (relLev == ENReleaseLevel.rlBeta)
                {
                    releId = "b";
                }

                Version = string.Format("{0}.{1}{2}.{3}", majorV, minorV, releId, buildV);

                Logger.InfoFormat("QuickBooks version: {0}", Version);

                // Acceptance is recorded only once a session is up. If this load cleared the flag
                // and then failed, the next load restarts QuickBooks again.
                SetCertificateAccepted();
                sessionManager.ErrorRecoveryID.SetValue(errorRecovId);

                // Must run after the session exists because it sends a host query through the
                // manager. An exception here still goes through the cleanup below.
                SetHostApplicationProps();

                // Handlers run synchronously before true is returned; an exception from a handler
                // is caught below and tears the session down.
                OnSessionEstablished();
                return true;
            }
            catch ( Exception ex )
            {
                Logger.Error("Error in LoadQBSession.", ex);

                // Teardown reverses setup, guided by the flags, and then the original exception is
                // rethrown. The manager and facade fields stay assigned.
                if (sessionBegun)
                {
                    sessionManager.EndSession();
                    sessionBegun = false;
                }

                if (connectionOpen)
                {
                    sessionManager.CloseConnection();
                    connectionOpen = false;
                }

                throw;
            }
        }

        /// <summary>
        /// Closes any running QuickBooks once the user agrees, then starts its executable again.
        /// The start is elevated through runas when the desktop process runs as administrator. It
        /// then waits 30 seconds. Returns false if the user cancels or the start throws
        /// Win32Exception.
        /// </summary>
        private bool LaunchQBAsAdmin()
        {

            Process[] procs = GetQBProcess();
            if (UserOKKillingProc(procs))
            {
                if (procs != null)
                {
                    // Null entries are skipped before killing.
                    foreach (var qbProc in procs.Where(qbProc => (!ReferenceEquals(qbProc, null))))
                    {
                        qbProc.Kill();
                    }
                }
                string qbPath = _qbProductInfo.Path;

                ProcessStartInfo newStartInfo = new ProcessStartInfo { FileName = qbPath };
                // check if the desktop process runs with elevated privileges.
                Process desktopProc = GetDesktopProcess();

                // IsRunningAsAdmin returns false for a null process, so with no desktop process
                // found QuickBooks starts without elevation.
                if (IsAdminHelper.IsRunningAsAdmin(desktopProc))
                {
                    Logger.Info("Launch QuickBooks as Admin.");
                    newStartInfo.UseShellExecute = true;
                    // The runas verb requires UseShellExecute. If the user declines the elevation
                    // prompt, Process.Start throws the Win32Exception caught below.
                    newStartInfo.Verb = "runas";
                }
                else
                {
                    Logger.Info("Launch QuickBooks as Non-Admin.");
                }
                try
                {
                    Process.Start(newStartInfo);
                }
                catch (Win32Exception)
                {
                    Logger.ErrorFormat("Failure to launch QuickBooks file: {0}.", qbPath);
                    return false;
                }
                // Blocks the calling thread for 30 seconds so QuickBooks can finish starting
                // before the connection is opened.
                System.Threading.Thread.Sleep(30000);
                return true;
            }
            return false;
        }

        private bool UserOKKillingProc(Process[] procs)
        {
            Logger.Info("Try to kill QuickBooks process.");
            if (procs != null)
            {
                // If MainWindow Title is empty, the process does not have Window Handle
                if (procs.Any(proc => !string.IsNullOrEmpty(proc.MainWindowTitle)))
                {
                    // Only a process with a main window title triggers this warning; windowless
                    // instances are killed without asking. Cancel aborts the restart.
                    DialogResult dr = MessageBox.Show("The QuickBooks application will be closed.\nYou must save changes before continuing or they will be lost.", "Warning", MessageBoxButtons.OKCancel);
                    if (dr == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            // Null (no QuickBooks running) also counts as consent.
            return true;
        }

        private Process[] GetQBProcess()
        {
            Logger.Info("Try to get QuickBooks process.");
            string qbPath = _qbProductInfo.Path;
            var qbProcName = Path.GetFileNameWithoutExtension(qbPath);
            // The process name is the executable's file name without its extension, e.g. a path
            // ending in app.exe searches for app.
            Process[] procs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(qbPath));
            if (procs.Length == 0)
            {
                // An empty result becomes null, which callers treat as nothing running.
                return null;
            }
            if (procs.Length == 1)
            {
                return procs;
            }
            Logger.InfoFormat("QuickBooks process. There are {0} instances of {1}. Only expected 1 instance.", procs.Length, qbProcName);
            return procs;
        }
        private Process GetDesktopProcess()
        {
            // With several matches the first is used; with none the result is null.
            Process[] procs = Process.GetProcessesByName("CyvaVio.Desktop");
            if (procs.Length == 0)
            {
                return null;
            }
            if (procs.Length == 1)
            {
                return procs[0];
            }
            return procs[0];
        }

        /// <summary>
        /// Close connection to QuickBooks and optionally end the session we began earlier.
        /// </summary>
        public void CloseQBSession()
        {
            Logger.Info("End the session and close the connection to QuickBooks.");
            // Calling this again, or before any load, only logs, because sessionManager is null.
            if (sessionManager != null)
            {
                if (sessionBegun == true)
                {
                    sessionManager.EndSession();
                    sessionBegun = false;
                }
                if (connectionOpen == true)
                {
                    sessionManager.CloseConnection();
                    connectionOpen = false;
                }
                sessionManager = null;
                _qbFacade = null;
            }
        }

        private bool GetCertificateAccepted()
        {
            Logger.Info("Try to get certificate accepted info from Registry.");
            // Only the exact lowercase string true counts; a missing or empty value, or any other
            // text, means not accepted.
            string bAccepted = QuickBooksRegistry.GetQBInfoFromRegistry("CertificateAccepted");
            if (string.IsNullOrEmpty(bAccepted))
            {
                return false;
            }
            
            bool optionValue = bAccepted.Equals("true");
            Logger.InfoFormat("Is certificate accepted: {0}", optionValue);
            return optionValue;
        }

        private void SetCertificateAccepted(bool bAccepted = true)
        {
            // Stored as lowercase true or false, to match the exact comparison in
            // GetCertificateAccepted.
            QuickBooksRegistry.SetQBInfoInRegistry("CertificateAccepted", bAccepted.ToString().ToLower());
        }

        // Retrieves QB app information from QB
        private void SetHostApplicationProps()
        {
            Logger.Info("Set Host application properties.");

            // Error recovery is checked before any request is sent on the new session.
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);
            
            // Retrieve Quickbooks supported Major and Minor version numbers
            IMsgSetRequest hostQueryMsgSetRq = sessionManager.CreateMsgSetRequest("US", 1, 0);
            // Message set for country US at spec version 1.0, carrying a single HostQuery request.
            hostQueryMsgSetRq.AppendHostQueryRq();
            IMsgSetResponse hostQueryMsgSetRs = sessionManager.DoRequests(hostQueryMsgSetRq);
            // A null response gets one retry. If the response is still null, or its first entry
            // has a negative status code, loading aborts with ApplicationException.
            if (hostQueryMsgSetRs == null)
            {
                hostQueryMsgSetRs = sessionManager.DoRequests(hostQueryMsgSetRq);
            }

            if (hostQueryMsgSetRs == null)
            {
                throw new ApplicationException("Cannot retrieve necessary information from QuickBooks.");
            }
            IResponse hostResponse = hostQueryMsgSetRs.ResponseList.GetAt(0);
            if (hostResponse.StatusCode < 0)
            {
                throw new ApplicationException("Cannot retrieve necessary information from QuickBooks.");
            }
            IHostRet hostRet = hostResponse.Detail as QBFC13Lib.IHostRet;

            // Each field is read through SafeGetValue, so a missing field becomes null or false
            // instead of throwing.
            QBAppProperties.HostMajorVer = hostRet.MajorVersion.SafeGetValue();
            QBAppProperties.HostMinorVer = hostRet.MinorVersion.SafeGetValue();
            QBAppProperties.ProductName = hostRet.ProductName.SafeGetValue();
            QBAppProperties.IsAutoLogin = hostRet.IsAutomaticLogin.SafeGetValue();

            //Get the supported xml version QBFC13 can provide
            IBSTRList qbxmlVerList = hostRet.SupportedQBXMLVersionList as IBSTRList;
            
            {
                var dMax = 0.0;

                // Finds the highest supported qbXML version. Each entry is parsed with the current
                // culture, and an empty list leaves 0.
                for (int i = 0; i <= qbxmlVerList.Count - 1; i++)
                {
                    var sqbXmlversion = qbxmlVerList.GetAt(i);
                    double dqbXmlVersion = System.Convert.ToDouble(sqbXmlversion);
                    if (dqbXmlVersion > dMax)
                    {
                        dMax = dqbXmlVersion;
                    }
                }

                double min14 = 14.0;
                double max13 = 13.0;
                // Caps the spec version at 13: a maximum of 16.0 stores 13, while 12.0 stores 12.
                if ( dMax >= min14)
                {
                    QBAppProperties.qbXmlSpecVer = System.Convert.ToInt16(max13);
                }
                else
                {
                    QBAppProperties.qbXmlSpecVer = System.Convert.ToInt16(dMax);
                }
            }
        }
    }
}
