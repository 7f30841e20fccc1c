/*
 * Manages QBFC session error recovery around each request. For data requests recovery is switched
 * on so the session saves message sets; for prepare requests it is left off or switched off. When
 * the session holds recovery info, the recovery status is fetched and known status codes are
 * logged as warnings. For any other status, the saved request is resent if the first stored
 * response has a negative status. The stored recovery info is then cleared, and a failure to fetch
 * the status becomes a QBConnectionException.
 */
using System;
using MellaLor.Utilities;
using QBFC13Lib;
using MellaLor.QuickBooks.Exceptions;
using log4net;

namespace MellaLor.QuickBooks
{
    public static class QBErrorRecovery
    {
        public static void CheckErrorRecovery(ILog Logger, QBSessionManager sessionManager, RequestType rqType)
        {
            // check for error recovery mode 
            if (rqType == RequestType.Prepare && !sessionManager.EnableErrorRecovery) 
            { 
                // A prepare request with recovery already off skips the check, so no recovery info
                // is read or cleared.
                return;
            }

            if (rqType == RequestType.Data && !sessionManager.EnableErrorRecovery)
            {
                // enable error recovery for subsequent data update
                EnableErrorRecovery(sessionManager);
            }

            // get error recovery response if available
            if (sessionManager.IsErrorRecoveryInfo())
            {
                IMsgSetResponse errorRecoveryResponse;

                try
                {
                    errorRecoveryResponse = sessionManager.GetErrorRecoveryStatus();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // The original exception is only logged; callers see the fixed connection
                    // message.
                    throw new QBConnectionException();
                }

                // print error recovery message
                switch (errorRecoveryResponse.Attributes.MessageSetStatusCode)
                {
                    case "600":
                        Logger.Warn("The oldMessageSetID does not match any stored IDs, and no newMessageSetID is provided.");
                        break;
                    case "9001":
                        Logger.Warn("Invalid checksum. The newMessageSetID specified, matches the currently stored ID, but checksum fails.");
                        break;
                    case "9002":
                        Logger.Warn("No stored response was found.");
                        break;
                    case "9004":
                        Logger.Warn("Invalid MessageSetID, greater than 24 character was given.");
                        break;
                    case "9005":
                        Logger.Warn("Unable to store response.");
                        break;
                    default:
                    {
                        // check for retry condition
                        if (errorRecoveryResponse.ResponseList != null)
                        {
                            // Only the first response in the list is inspected; a negative status
                            // causes the saved message set to be resent through the session.
                            int retryStatus = errorRecoveryResponse.ResponseList.GetAt(0).StatusCode;

                            // resend request if need be
                            if (retryStatus < 0)
                            {
                                IMsgSetRequest requestRetry = sessionManager.GetSavedMsgSetRequest();
                                errorRecoveryResponse = sessionManager.DoRequests(requestRetry);
                                IResponse retryResponse = errorRecoveryResponse.ResponseList.GetAt(0);
                                int status = retryResponse.StatusCode;
                            }
                        }
                        break;
                    }
                }
                // Runs after every branch of the switch, the warning codes included.
                sessionManager.ClearErrorRecovery();
            }
            // disable error recovery for read only
            if (rqType == RequestType.Prepare && sessionManager.EnableErrorRecovery)
            {
                // Comes after recovery handling, so a prepare call still processes pending
                // recovery info before recovery is switched off.
                DisableErrorRecovery(sessionManager);
            }
        }

        /// <summary>
        /// Both flags change together; saving the request info is what gives GetSavedMsgSetRequest
        /// a request to resend.
        /// </summary>
        private static void EnableErrorRecovery(QBSessionManager sessionManager)
        {
            // enable error recovery
            sessionManager.EnableErrorRecovery = true;
            sessionManager.SaveAllMsgSetRequestInfo = true;
        }

        private static void DisableErrorRecovery(QBSessionManager sessionManager)
        {
            // disable error recovery
            sessionManager.EnableErrorRecovery = false;
            sessionManager.SaveAllMsgSetRequestInfo = false;
        }
    }
}
