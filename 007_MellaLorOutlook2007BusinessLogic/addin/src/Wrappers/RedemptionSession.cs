using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities.ComUtils;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// Redemption sessions on Outlook's MAPI session: one kept logged on for the add-in's lifetime, and
    /// new ones for callers that log on themselves.
    /// </summary>
    internal sealed class RedemptionSession : ISession
    {
        private readonly RDOSession _session;

        public RedemptionSession(NameSpace session)
        {
            _session = new RDOSession { MAPIOBJECT = session.MAPIOBJECT };
        }

        public RDOSession GetExistingRDOSession()
        {
            return _session;
        }

        /// <summary>A session that is not logged on yet (set its MAPIOBJECT).</summary>
        public RDOSession GetNewRDOSession()
        {
            return new RDOSession();
        }

        public void SetOfflineStatus(bool offline)
        {
            _session.Offline = offline;
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(_session);
        }
    }
}
