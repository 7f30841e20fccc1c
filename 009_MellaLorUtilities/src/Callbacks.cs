/*
 * Declares the global delegate types used to raise connection, update, upload, notification and
 * calendar events, plus request delegates whose last parameter is a result callback taking a
 * payload and a canceled flag. The namespace adds a deferred-link interface pair, in which a
 * target links to a source and a source unlinks a target while passing it a DeferredResult, and an
 * IExpiring contract for cached items.
 */
using System;
using System.Collections.Generic;
using MellaLor.Utilities.Caching;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;

public delegate void ConnectionChangeEventHandler(ConnectionStatus connectionStatus);
/// <summary>
/// Returns a sequence rather than a list, so an implementation may yield its strings lazily.
/// </summary>
public delegate IEnumerable<string> FeatureConfigurationMethod();
public delegate void SpeedbumpNotifyEventHandler(string messageTitle, string statusDescription, string updateUrl);
public delegate void UpdateRequiredEventHandler(string messageTitle, string statusDescription, string updateurl);
public delegate void UploadStatusChangeEventHandler(string localPath, string webPath, ProgressInformation.ProgressType status,
                                                    FileAction actionType, string emailMoveSource, string emailDestination);
public delegate void UploadCompletedEventHandler(string folderPath);
public delegate void NotificationMessageAlertHandler(string message,  ProgressInformation.ProgressType status);
public delegate void NotificationProgressHandler(ProgressInformation.ProgressType progressType, string fileName, string uid, string message);

/// <summary>
/// The handler gets the requested page size and an OnWebPageResult through which it reports what
/// the page returned or that it was canceled.
/// </summary>
public delegate void OnShowWebPageHandler(string url, int width, int height, OnWebPageResult callback);

public delegate void OnTransferTokensHandler(string productId, string viewProduct, string productKey, OnTransferTokensResult callback);
public delegate void OnTransferTokensResult(string results, bool canceled);

public delegate void OnWebPageResult(string results, bool canceled);

public delegate void OnMultiSignonDataHandler(MultiSignonRequest request, OnMultiSignonDataResult callback);
public delegate void OnMultiSignonDataResult(MultiSignonResponse results, bool canceled);

public delegate void GetMattersCallback(MatterList matterList);

namespace MellaLor.Utilities
{
    public interface IDeferredLinkSource<T>
    {
        void Unlink(IDeferredLinkTarget<T> target, DeferredResult<T> results);
    }

    public interface IDeferredLinkTarget<T>
    {
        void LinkTo(IDeferredLinkSource<T> source);
    }
    

    namespace Caching
    {
        public interface IExpiring
        {
            /// <summary>
            /// Nullable, so an implementer may return null instead of a span.
            /// </summary>
            TimeSpan? ExpiresIn { get; }
        }
    }
}
