/*
 * Provides Redemption RDO sessions, existing or new, and sets the offline status.
 */
using System;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface ISession : IDisposable
    {
        Redemption.RDOSession GetExistingRDOSession();

        Redemption.RDOSession GetNewRDOSession();

        void SetOfflineStatus(bool offline);
    }
}
