/*
 * Signals a lost QuickBooks connection; its message is fixed text asking the user to restart the
 * sync dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.QuickBooks.Exceptions
{
    public class QBConnectionException : Exception
    {
        public override string Message
        {
            get
            {
                return "Could not connect to QuickBooks, please restart the QuickBooks sync dialog to reconnect.";
            }
        }
    }
}
