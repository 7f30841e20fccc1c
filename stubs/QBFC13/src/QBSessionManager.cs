// Stand-in for the QuickBooks SDK's session manager (QBFC13 QBSessionManager), which can't be had: a
// plain class that opens a connection, begins a session on a company file (Company.cs) and answers
// message sets from it. QuickBooks itself is stood in for by QuickBooksStandIn.Host in this process:
// it keeps each company file open once for all sessions, writes it after every change, and can close
// it (as a user quitting QuickBooks would), after which the sessions on it fail. Error recovery keeps
// the last saved message set per ErrorRecoveryID, so a set sent while QuickBooks was gone can be sent
// again after reconnecting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using QuickBooksStandIn;

namespace QBFC13Lib
{
    public class QBSessionManager
    {
        // HRESULTs of the SDK's session errors.
        private const int ConnectionNotOpen = unchecked((int)0x80040408);
        private const int SessionNotBegun = unchecked((int)0x80040409);
        private const int CompanyNotOpen = unchecked((int)0x80040410);
        private const int UnsupportedVersion = unchecked((int)0x80040411);

        private readonly AuthPreferences _preferences = new AuthPreferences();
        private readonly QBId _errorRecoveryId = new QBId();
        private bool _connectionOpen;
        private Host.OpenCompany _company;

        public IAuthPreferences QBAuthPreferences { get { return _preferences; } }

        public IQBGUIDType ErrorRecoveryID { get { return _errorRecoveryId; } }

        public bool EnableErrorRecovery { get; set; }

        public bool SaveAllMsgSetRequestInfo { get; set; }

        public string ApplicationName { get; private set; }

        public void OpenConnection2(string appId, string appName, ENConnectionType connType)
        {
            if (string.IsNullOrEmpty(appName)) throw new COMException("An application name is required to open a connection.", ConnectionNotOpen);
            ApplicationName = appName;
            _connectionOpen = true;
        }

        public void BeginSession(string qbFile, ENOpenMode openMode)
        {
            if (!_connectionOpen) throw new COMException("A connection must be opened before a session begins.", ConnectionNotOpen);
            if (_company != null) throw new COMException("A session is already open.", SessionNotBegun);
            if (string.IsNullOrEmpty(qbFile)) throw new COMException("A company file must be named.", CompanyNotOpen);
            _company = Host.Open(qbFile);
        }

        public void EndSession()
        {
            if (_company == null) throw new COMException("No session has begun.", SessionNotBegun);
            Host.Release(_company);
            _company = null;
        }

        public void CloseConnection()
        {
            if (_company != null) EndSession();
            _connectionOpen = false;
        }

        public void GetVersion(out short majorVersion, out short minorVersion, out ENReleaseLevel releaseLevel, out short releaseNumber)
        {
            majorVersion = 13;
            minorVersion = 0;
            releaseLevel = ENReleaseLevel.rlRelease;
            releaseNumber = 1;
        }

        public IMsgSetRequest CreateMsgSetRequest(string country, short qbXMLMajorVersion, short qbXMLMinorVersion)
        {
            if (country != "US") throw new COMException(string.Format("The country \"{0}\" is not supported.", country), UnsupportedVersion);
            if (qbXMLMajorVersion < 1 || qbXMLMajorVersion > 13) throw new COMException(string.Format("qbXML version {0}.{1} is not supported.", qbXMLMajorVersion, qbXMLMinorVersion), UnsupportedVersion);
            return new MsgSetRequest(country, qbXMLMajorVersion, qbXMLMinorVersion);
        }

        public IMsgSetResponse DoRequests(IMsgSetRequest request)
        {
            var set = request as MsgSetRequest;
            if (set == null) throw new ArgumentException("The message set was not created by this session manager.");
            if (_company == null) throw new COMException("No session has begun.", SessionNotBegun);

            var recoveryId = _errorRecoveryId.IsSet ? _errorRecoveryId.GetValue() : null;
            Host.Recovery saved = null;
            if (EnableErrorRecovery && SaveAllMsgSetRequestInfo && recoveryId != null)
            {
                saved = Host.SaveRequest(recoveryId, set);
            }

            var response = Host.Process(_company, set);
            if (saved != null) saved.Response = response;
            return response;
        }

        public bool IsErrorRecoveryInfo()
        {
            return _errorRecoveryId.IsSet && Host.FindRecovery(_errorRecoveryId.GetValue()) != null;
        }

        /// <summary>The answer QuickBooks gave to the saved set, or status -1 for a set it never answered.</summary>
        public IMsgSetResponse GetErrorRecoveryStatus()
        {
            var saved = _errorRecoveryId.IsSet ? Host.FindRecovery(_errorRecoveryId.GetValue()) : null;
            if (saved == null) return new MsgSetResponse("9002", Enumerable.Empty<IResponse>());
            if (saved.Response != null && saved.Response.ResponseList.Count == 0) return new MsgSetResponse("9002", Enumerable.Empty<IResponse>());
            if (saved.Response != null) return new MsgSetResponse("0", Enumerable.Range(0, saved.Response.ResponseList.Count).Select(saved.Response.ResponseList.GetAt));
            return new MsgSetResponse("0", new IResponse[] { new Response(ENResponseType.rtHostQueryRs, -1, "Error", "The message set was not processed by QuickBooks.", null) });
        }

        public IMsgSetRequest GetSavedMsgSetRequest()
        {
            var saved = _errorRecoveryId.IsSet ? Host.FindRecovery(_errorRecoveryId.GetValue()) : null;
            if (saved == null) throw new COMException("No saved message set.", SessionNotBegun);
            return saved.Request;
        }

        public void ClearErrorRecovery()
        {
            if (_errorRecoveryId.IsSet) Host.ClearRecovery(_errorRecoveryId.GetValue());
        }

        private sealed class AuthPreferences : IAuthPreferences
        {
            public int AuthFlags;
            public ENPersonalDataPrefType PersonalData;
            public ENUnattendedModePrefType UnattendedMode;

            public void PutAuthFlags(int authFlags) { AuthFlags = authFlags; }
            public void PutPersonalDataPref(ENPersonalDataPrefType pref) { PersonalData = pref; }
            public void PutUnattendedModePref(ENUnattendedModePrefType pref) { UnattendedMode = pref; }
        }
    }
}

namespace QuickBooksStandIn
{
    using QBFC13Lib;

    /// <summary>
    /// The stand-in QuickBooks program: the company files it has open and what error recovery saved.
    /// </summary>
    public static class Host
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, OpenCompany> Companies = new Dictionary<string, OpenCompany>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Recovery> Recoveries = new Dictionary<string, Recovery>(StringComparer.OrdinalIgnoreCase);

        internal sealed class OpenCompany
        {
            public string Path;
            public CompanyFile File;
            public int Sessions;
            public bool Closed;
        }

        internal sealed class Recovery
        {
            public MsgSetRequest Request;
            public IMsgSetResponse Response;
        }

        internal static OpenCompany Open(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            lock (Lock)
            {
                OpenCompany company;
                if (!Companies.TryGetValue(full, out company))
                {
                    company = new OpenCompany { Path = full, File = CompanyFile.Load(full) };
                    Companies[full] = company;
                }
                company.Sessions++;
                return company;
            }
        }

        internal static void Release(OpenCompany company)
        {
            lock (Lock)
            {
                company.Sessions--;
                if (company.Sessions <= 0 && !company.Closed) Companies.Remove(company.Path);
            }
        }

        internal static IMsgSetResponse Process(OpenCompany company, MsgSetRequest set)
        {
            lock (Lock)
            {
                if (company.Closed) throw new COMException("The connection to QuickBooks has been lost.", unchecked((int)0x80040420));
                var engine = new CompanyEngine(company.File);
                var responses = new List<IResponse>();
                var changed = false;
                foreach (var request in set.Requests)
                {
                    responses.Add(engine.Process(request));
                    changed |= engine.Changed;
                }
                if (changed) company.File.Save(company.Path);
                return new MsgSetResponse("0", responses);
            }
        }

        /// <summary>
        /// QuickBooks closes the company file, as when a user quits it: every session open on it fails
        /// from now on; a new session opens the file again.
        /// </summary>
        public static void CloseCompany(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            lock (Lock)
            {
                OpenCompany company;
                if (Companies.TryGetValue(full, out company))
                {
                    company.Closed = true;
                    Companies.Remove(full);
                }
            }
        }

        internal static Recovery SaveRequest(string recoveryId, MsgSetRequest set)
        {
            lock (Lock)
            {
                var saved = new Recovery { Request = set };
                Recoveries[recoveryId] = saved;
                return saved;
            }
        }

        internal static Recovery FindRecovery(string recoveryId)
        {
            lock (Lock)
            {
                Recovery saved;
                return Recoveries.TryGetValue(recoveryId, out saved) ? saved : null;
            }
        }

        internal static void ClearRecovery(string recoveryId)
        {
            lock (Lock)
            {
                Recoveries.Remove(recoveryId);
            }
        }
    }
}
