/*
 * Manages sign-on and the set of ADC resource provider connections for the desktop agent, and
 * exposes a calendar cache whose updates are re-raised to subscribers. Connect funnels through
 * StartConnecting, which shares one in-flight attempt. That attempt calls GetSignonData to ask the
 * UI provider for multi-product sign-on data, tears down old providers, then
 * LoadConnectionsWithCosiData creates and connects new ones. Provider connection events are folded
 * into one aggregate status raised through OnConnectionChanged. Disconnect, ForceTearDown and the
 * constructor all end in Init, which rebuilds the calendar cache and clears the retry timer and
 * the shared connect deferred.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using MellaLor.Win32;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Calendars;
using CyvaVio.Desktop.Agent.OnePass;
using CyvaVio.Desktop.Agent.UIProvider;
using CyvaVio.DesktopCosi;
using TransferTokenResponse = MellaLor.Utilities.ElvoLix.Files.TransferTokenResponse;

namespace CyvaVio.Desktop.Agent.Providers
{
    /// <summary>
    /// Serves as the IAccessTokenProvider passed to the provider factory and to each provider's
    /// Connect call, and owns the providers' lifetime.
    /// </summary>
    public class CentralSignon : IAccessTokenProvider
    {
        private const string _productKey = "YOUR_PRODUCT_KEY";
        /// <summary>
        /// Sent as the generic product in sign-on requests, used as the view product unless exactly
        /// one product is installed, and used as the key when deleting a stored token.
        /// </summary>
        private const string _productId = "DSKADC";

        /// <summary>
        /// Live providers whose OnConnectionChanged is routed to OnADCConnectionChanged; Init
        /// replaces this list with a new empty one.
        /// </summary>
        private List<IADCResourceProvider> _resourceProviders = new List<IADCResourceProvider>();
        /// <summary>
        /// Providers waiting to be unsubscribed and disconnected, either at the start of the next
        /// sign-on that returns a non-empty list (InternalConnect) or immediately (Disconnect, for
        /// the live list only).
        /// </summary>
        private readonly List<IADCResourceProvider> _torndownProviders = new List<IADCResourceProvider>();
        /// <summary>
        /// Profile identifier from the last sign-on response, used by GetUserProfileName when no
        /// provider reports a ClientGuid.
        /// </summary>
        private string _userProfileIdentifier;
        private bool _haveADCConnection;
        /// <summary>
        /// One-shot retry timer set after a failed sign-on; replacing it through
        /// Interlocked.Exchange disposes the previous timer.
        /// </summary>
        private Timer _timer;

        public delegate void CSConnectionChanged(ConnectionStatus status);

        public string CurrentEnvironment { get; private set; }

        public UIProvider.IUIProvider UIProvider { get; set; }

        #region "Public Mehtods/Events"
        public static string ProductKey
        {
            get { return _productKey; }
        }

        private CSConnectionChanged OnCSConnectionChanged;
        public event CSConnectionChanged OnConnectionChanged
        {
            add { OnCSConnectionChanged += value; }
            remove { OnCSConnectionChanged -= value; }
        }

        private CalendarDataChangedEventHandler OnPAEventChanged;
        public event CalendarDataChangedEventHandler OnCalendarUpdated 
        {
            add { OnPAEventChanged += value; }
            remove { OnPAEventChanged -= value; }
        }
        /// <summary>
        /// Cached aggregate of the providers' states, updated by OnADCConnectionChanged and reset
        /// by ForceTearDown and Disconnect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _haveADCConnection;
            }
        }

        public CalendarItemCache CalendarCache { get; private set; }

        public IEnumerable<IADCResourceProvider> Providers
        {
            get
            {
                return _resourceProviders;
            }
        }
        #endregion



        public CentralSignon()
        {
            Init();
        }

        /// <summary>
        /// Safe to call repeatedly: the old cache is unsubscribed before it is disposed, so a
        /// disposed cache cannot raise into this object.
        /// </summary>
        private void Init()
        {
            if (CalendarCache != null)
            {
                CalendarCache.CalendarUpdated -= CalendarCacheOnCalendarUpdated;
                CalendarCache.Dispose();
            }

            _userProfileIdentifier = string.Empty;
            _resourceProviders = new List<IADCResourceProvider>();
            // Exchange hands back the previous timer, and the using block disposes it, cancelling
            // any pending reconnect. It also clears the shared connect deferred, so the next
            // StartConnecting begins a fresh attempt.
            using (Interlocked.Exchange(ref _timer, null))
            {
                Interlocked.Exchange(ref _connectingDeferred, null);
            }

            CurrentEnvironment = PaProducts.GetTargetEnvironmentName();
            // The string list gives the calendar property names handed to the cache factory
            // together with its strategy, storage, applicator and stream-processor types.
            CalendarCache = new CalendarItemCache(this, new CalendarCacheFactory<DateRangeRequestStrategy, CalendarCacheDB, CalendarItemCacheStorageFileSystem, CalendarChangeApplicator, iCalStreamProcessor> (
                new List<string>
                    { 
                        "loc_id", 
                        "X-UID", 
                        "UID",
                        "RECURRENCE-ID",
                        "X-ISDELETED",
                        "X-TRCALID",
                        "X-TREVENTID",
                        "X-TRMATTERID",
                        "X-PARENTISDELETED",
                        "DTSTART"
                    }));
            CalendarCache.CalendarUpdated += CalendarCacheOnCalendarUpdated;
        }

        void CalendarCacheOnCalendarUpdated(CalendarDataChange calendarDataChange)
        {
            if (OnPAEventChanged != null)
            {
                OnPAEventChanged(calendarDataChange);
            }
        }

        /// <summary>
        /// Adapts the shared bool deferred to a SignonToken deferred. On success the caller gets a
        /// new, empty SignonToken, not the sign-on data; on failure the inner exception is
        /// forwarded.
        /// </summary>
        public Deferred<SignonToken> Connect()
        {
            CurrentEnvironment = PaProducts.GetTargetEnvironmentName();
            Context.Current.Logger.InfoFormat("Connecting to {0}...", CurrentEnvironment);

            var connectionDeferred = new Deferred<SignonToken>();
            var deferral = StartConnecting();
            deferral.AddCallback(success =>
                {
                    connectionDeferred.DoCallbacks(new DeferredResult<SignonToken>(new SignonToken()));
                    return success;
                },
                fail =>
                    {
                        connectionDeferred.DoErrbacks(fail.Exception);
                        return fail;
                    });

            return connectionDeferred;
        }

        /// <summary>
        /// The deferred returned by Connect is not observed here, so the outcome is known only
        /// through OnConnectionChanged.
        /// </summary>
        public void ResetConnection()
        {
            Context.Current.Logger.Info("Resetting Connection.");

            Disconnect(false);
            Connect();        
        }

        /// <summary>
        /// Unlike Disconnect, providers are neither unsubscribed nor disconnected here; they are
        /// moved to the teardown list and handled at the next sign-on.
        /// </summary>
        public void ForceTearDown()
        {
            Context.Current.Logger.Info("TearingDown CentralSignon.");

            _torndownProviders.AddRange(_resourceProviders);
            _resourceProviders.Clear();
            _haveADCConnection = false;

            FireOnConnectionChanged(ConnectionStatus.Disconnected);

            Init();
        }

        /// <summary>
        /// Unsubscribes each provider before disconnecting it, so its disconnect event cannot
        /// re-run OnADCConnectionChanged while the list is being cleared.
        /// </summary>
        public void Disconnect(bool userHasSignedOff)
        {
            Context.Current.Logger.Info("Disconnecting CentralSignon.");

            foreach (var resourcesProvider in _resourceProviders)
            {
                resourcesProvider.OnConnectionChanged -= OnADCConnectionChanged;
                resourcesProvider.Disconnect(userHasSignedOff);
            }

            _resourceProviders.Clear();
            _haveADCConnection = false;

            FireOnConnectionChanged(ConnectionStatus.Disconnected);

            Init();
        }
        
        private void FireOnConnectionChanged(ConnectionStatus status)
        {
            if (OnCSConnectionChanged != null)
                OnCSConnectionChanged(status);
        }

        /// <summary>
        /// Ignores the arguments and recomputes the state over all providers. For example, with two
        /// providers where one drops and one stays connected, Connected is still reported.
        /// </summary>
        private void OnADCConnectionChanged(bool isConnected, IADCResourceProvider provider)
        {
            bool haveAnyConnection = Providers.Any(p => p.IsConnected);

            _haveADCConnection = haveAnyConnection;

            FireOnConnectionChanged(haveAnyConnection ? ConnectionStatus.Connected : ConnectionStatus.Disconnected);
        }

        /// <summary>
        /// This method encapsulates setting up the connections that we would want ot make.
        /// Connecting only has to be done once at a time so the deferred is shared.
        /// </summary>
        private Deferred<bool> StartConnecting()
        {
            var newDeferred = new Deferred<bool>();
            // CompareExchange stores newDeferred only when no attempt is running and returns the
            // previous value. A null result means this caller starts the attempt; otherwise the
            // running attempt's deferred is returned and shared.
            var deferred = Interlocked.CompareExchange(ref _connectingDeferred, newDeferred, null);
            if (deferred == null)
            {
                deferred = _connectingDeferred ?? newDeferred;
                // Clears the field whether the attempt succeeds or fails, so a later Connect
                // starts a new attempt and does not reuse a finished one.
                deferred.AddBoth(result =>
                    {
                        Interlocked.Exchange(ref _connectingDeferred, null);

                        return result;
                    });

                InternalConnect(deferred);
            }
            
            return deferred;
        }

        /// <summary>
        /// Runs once per attempt, and again from the retry timer with the same deferred until
        /// sign-on either yields data or fails with no retry.
        /// </summary>
        private void InternalConnect(Deferred<bool> deferred)
        {
            var getSingonData = GetSignonData();
            getSingonData.AddCallback(success =>
                {
                    var signonList = success.Data.SignonList;
                    Context.Current.Logger.InfoFormat("GetSignonData SignonList: {0}", signonList != null ? signonList.Count.ToString() : "null");
                    // A null list means the user cancelled (GetSignonData nulls it when the
                    // response was not "Responded"). An empty list fails the attempt with
                    // UserCanceled false.
                    if (signonList == null || signonList.Count == 0)
                    {
                        deferred.DoErrbacks(new DeferredError<bool>(new NoSignonDataException("No Signon Information Available.")
                        {
                            UserCanceled = signonList == null,
                        }));
                    }
                    else
                    {
                        _torndownProviders.AddRange(_resourceProviders);
                        _resourceProviders.Clear();
                        
                        if(_torndownProviders.Any())
                        {
                            var timer = Stopwatch.StartNew();

                            // Walks backwards so RemoveAt(i) never shifts entries that are still
                            // to be visited. Each provider is unsubscribed first so its disconnect
                            // does not raise the aggregate event.
                            for (var i = _torndownProviders.Count - 1; i >= 0; i--)
                            {
                                _torndownProviders[i].OnConnectionChanged -= OnADCConnectionChanged;

                                if (_torndownProviders[i].IsConnected)
                                {
                                    // Only providers still reporting IsConnected are disconnected;
                                    // all are removed from the list regardless.
                                    _torndownProviders[i].Disconnect(null);
                                }

                                _torndownProviders.RemoveAt(i);
                            }

                            timer.Stop();

                            // If teardown took, for example, 6200 ms, the attempt fails and new
                            // providers are not loaded. At 5000 ms or less it continues.
                            if (timer.ElapsedMilliseconds > 5000)
                            {
                                deferred.DoErrbacks(new Exception(string.Format("Closing of old sessions took too long ({0} ms).", timer.ElapsedMilliseconds)));
                                return success;
                            }
                        }

                        // New providers are created only after the old ones are gone, so
                        // _resourceProviders holds only the new set.
                        var creationDeferred = LoadConnectionsWithCosiData(success);
                        creationDeferred.AddCallback(
                            resultsSuccess =>
                                {
                                    deferred.DoCallbacks(true);
                                    return resultsSuccess;
                                },
                            resultsFail =>
                                {
                                    deferred.DoErrbacks(new Exception("Unable to Create Connection to ADC."));
                                    return resultsFail;
                                });
                    }

                    return success;
                },
                error =>
                    {
                        var innerException = error.Exception.InnerException;
                        Context.Current.Logger.WarnFormat("Error GetSignonData: {0}", innerException != null ? innerException.Message : error.Exception.Message);
                        // Any failure with an inner exception other than a UI display
                        // authorization error schedules a retry 4000 ms later (the Infinite period
                        // makes it one-shot). An authorization error, or a failure with no inner
                        // exception, fails the attempt instead.
                        if (innerException != null && innerException.GetType() != typeof (UIDisplayAuthorizationException))
                        {
                            using (Interlocked.Exchange(ref _timer, new Timer(obj => { InternalConnect(deferred); }, null, 4000, Timeout.Infinite)))
                            {
                                Context.Current.Logger.Info("Setup reconnection timer with 4 second interval.");
                            }
                        }
                        else
                        {
                            deferred.DoErrbacks(innerException);
                        }

                        return error;
                    });
        }

        private Deferred<bool> LoadConnectionsWithCosiData(DeferredResult<SignonToken> tokens)
        {
            var finished = new Deferred<bool>();

            // Registers every installed product with ADCProducts before creating providers from
            // the sign-on tokens.
            foreach (var productPair in PaProducts.GetInstalledProducts())
            {
                ADCProducts.Add(productPair.Value);
            }

            var deferral = ADCResourceProviderFactory.CreateCosiResourceProviders(tokens, this);
            deferral.AddCallback(
                success =>
                    {
                        var connectedDeferreds = new DeferredList<bool>();
                        // Each provider is added and subscribed before Connect is called on it, so
                        // connection events raised during Connect are already counted by
                        // OnADCConnectionChanged.
                        foreach (var adcResourceProvider in success.Data)
                        {
                            _resourceProviders.Add(adcResourceProvider);
                            adcResourceProvider.OnConnectionChanged += OnADCConnectionChanged;
                            connectedDeferreds.Add(adcResourceProvider.Connect(this));
                        }

                        ((Deferred<List<DeferredResult<bool>>>)connectedDeferreds).AddCallback(
                            successList =>
                                {
                                    // Yields true only if every provider's Connect result is true.
                                    // For example, results true, false, true yield false.
                                    finished.DoCallbacks(successList.Data.All(item => item.Data));
                                    return successList;
                                },
                            fail =>
                                {
                                    finished.DoErrbacks(new DeferredError<bool>(new DeferredExecutionException("")));
                                    return fail;
                                });

                        return success;
                    },
                fail =>
                    {
                        finished.DoErrbacks(fail.Exception);
                        return fail;
                    });

            return finished;
        }

        public string GetUserProfileName()
        {
            string userProfileGuid = string.Empty;

            if (IsConnected)
            {
                // Takes the first non-empty ClientGuid among providers, or falls back to the
                // stored profile identifier when there is none.
                string userProfileIdentifier = Providers.Where(p => !String.IsNullOrEmpty(p.ClientGuid)).
                    Select(p => p.ClientGuid).DefaultIfEmpty((_userProfileIdentifier)).First();

                // Reduces the identifier to its hash as eight uppercase hex digits. For example, a
                // hash of 0x1A2B3C4D gives "1A2B3C4D", and in environment "QA" the result becomes
                // "1A2B3C4D.QA". "PROD" (any case) or a blank environment adds no suffix.
                userProfileGuid = userProfileIdentifier.GetHashCode().ToString("X8");

                if (!String.IsNullOrWhiteSpace(CurrentEnvironment) && !String.Equals(CurrentEnvironment, "PROD", StringComparison.OrdinalIgnoreCase))
                    userProfileGuid = userProfileGuid + "." + CurrentEnvironment;
            }

            return userProfileGuid;
        }
        #region "OnePass Related"

        /// <summary>
        /// Reads the product key from a local-machine registry value, then deletes the token stored
        /// for the generic product id and the given environment.
        /// </summary>
        public static void RemoveSecuritySectionFromUserConfig(OnePassEnvironment enviroment)
        {
            string productKey;
            PaProducts.TryGetValueFromRegistry(Microsoft.Win32.RegistryHive.LocalMachine, "Software\\Minerex West\\PA", "ProductKey", out productKey);
            StoreProviderAccessor.DeleteToken(_productId, enviroment, productKey);
        }

        public static Configuration GetUserConfigurationFile()
        {
            return StoreProviderAccessor.GetUserConfigurationFile();             
        }


        #endregion
        #region "Central Signon Specific"
        

        private Deferred<bool> _connectingDeferred;

        /// <summary>
        /// Raises Connecting before anything else, and clears the stored identifier so a failed
        /// request leaves no stale profile.
        /// </summary>
        public Deferred<SignonToken> GetSignonData()
        {
            _userProfileIdentifier = string.Empty;

            FireOnConnectionChanged(ConnectionStatus.Connecting);

            var multiSignOnDeferral = new Deferred<SignonToken>();

            if (UIProvider == null)
            {
                // With no UI provider, returns an already failed deferred carrying a translated
                // message, without raising Disconnected.
                return Deferred<SignonToken>.Failure(new DeferredError<SignonToken>(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.CentralSignon.ShowCOSISignon.Exception"))));
            }

            // Requests sign-on for every installed product, using uppercase product ids.
            var productSignonList = PaProducts.GetInstalledProducts().Select(prod => prod.Value.ID.ToString().ToUpper()).ToList();

            var multiSignOnRequest = new MultiSignonRequest
            {
                EncryptionSchemeVersion = "1",
                GenericProduct = _productId,
                ProductKey = _productKey,
                ProductSignonList = productSignonList,
                ViewProduct = GetViewProduct(),
            };

            var deferral = UIProvider.GetMultiSignonData(multiSignOnRequest);
            deferral.AddCallback(success =>
                {
                    // A response that is not "Responded" is treated as a cancellation: the token's
                    // list is set to null, which InternalConnect reports with UserCanceled true.
                    var responded = success.Data.Type == MultiSignonDataResponse.ResponseType.Responded;
                    Context.Current.Logger.InfoFormat("GetMultiSignonData {0}, SignonList count: {1}", responded ? "responded" : "canceled", success.Data.SignonList.Count);
                    if (success.Data.SignonList.Count == 0)
                    {
                        FireOnConnectionChanged(ConnectionStatus.Disconnected);
                    }

                    var token = new SignonToken
                                    {
                                        SignonList = responded ? success.Data.SignonList : null
                                    };

                    multiSignOnDeferral.DoCallbacks(token);

                    // The profile identifier is recorded after the token callbacks have been run.
                    _userProfileIdentifier = success.Data.ProfileIdentifier;

                    return success;
                },
                fail =>
                    {
                        Context.Current.Logger.WarnFormat("Error GetMultiSignonData: {0}", fail.Exception.InnerException != null ? fail.Exception.InnerException.Message : fail.Exception.Message);
                        FireOnConnectionChanged(ConnectionStatus.Disconnected);

                        multiSignOnDeferral.DoErrbacks(new DeferredError<SignonToken>(
                            fail.Exception));

                        return fail;
                    });

            return multiSignOnDeferral;
        }
        
        private string GetViewProduct()
        {
            var installedProducts = PaProducts.GetInstalledProducts();
            // Exactly one installed product supplies its own view product; zero or several fall
            // back to _productId.
            if (installedProducts.Count == 1)
            {
                return installedProducts.Values.First().ViewProduct;
            }
            return _productId;
        }
        
        #endregion

        public Deferred<TransferTokenResponse> GetTransferToken()
        {
            var response = new Deferred<TransferTokenResponse>();

            // Without a UI provider, the deferred is returned as created, with no callback or
            // errback fired here.
            if (UIProvider == null)
            {
                return response;
            }

            var deferral = UIProvider.GetTransferTokens(_productId, GetViewProduct(), _productKey);
            deferral.AddCallback(
                success =>
                    {
                        // Any exception while wrapping the token is reported through the errback
                        // with a translated message, and the original exception is kept as the
                        // inner exception.
                        try
                        {
                            var getTransferTokenResponse = new TransferTokenResponse(true)
                            {
                                TransferToken = success.Data.Token,
                            };

                            response.DoCallbacks(new DeferredResult<TransferTokenResponse>(getTransferTokenResponse));
                        }
                        catch (Exception ex)
                        {
                            response.DoErrbacks(new DeferredError<TransferTokenResponse>(
                                new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.CentralSignon.GetTransferToken.ExceptionProcessingFailure"), ex)));
                        }
                        return success;
                    },
                fail =>
                    {
                        // The UI provider's failure is replaced by the same translated message;
                        // its exception is not attached.
                        response.DoErrbacks(new DeferredError<TransferTokenResponse>(
                            new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.CentralSignon.GetTransferToken.ExceptionProcessingFailure"))));
                        return fail;
                    });

            return response;
        }
    }
}
