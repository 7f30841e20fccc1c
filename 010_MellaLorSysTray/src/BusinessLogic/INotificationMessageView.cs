/*
 * View contract holding one notification that raises MessageClosed and flags whether it is a
 * progress message.
 */
using System;

namespace MellaLor.SysTray.BusinessLogic
{
    public interface INotificationMessageView
    {
        INotificationMessage Message { get; }
        event EventHandler MessageClosed;
        bool ProgressMessage { get; set; }
    }
}
