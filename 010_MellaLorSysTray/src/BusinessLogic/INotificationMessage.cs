/*
 * Notification contract with read-only text, an expiry event and explicit disposal.
 */
using System;

namespace MellaLor.SysTray.BusinessLogic
{
    public interface INotificationMessage
    {
        void Dispose();
        event EventHandler MessageExpired;
        string MessageText { get; }
    }
}
