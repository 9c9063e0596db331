/*
 * Manages the client's login session, first with an HTTP auth endpoint and then with a persistent
 * game-server connection, and exposes that progress through the observable State. Connect,
 * FlushAuth and the social-network methods build a JSON request from the linked social identities
 * and post it on a worker thread. The response is handled on the main thread: it is queued until
 * storage and user info exist, or parsed by ProcessAuthData, which can switch to a registration
 * round trip or start the game-server connection. After that, Update runs once per frame as a
 * state machine that connects, retries, processes queued commands and sends pings. Reconnect,
 * Disconnect and MarkAsConnected move the same State and use a coroutine to show the
 * lost-connection screen.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using Common;
using MiniJSON;
using Network;
using RSG;
using ServerData;
using ServerSide.Commands;
using Tools;
using Tools.MRGS;
using UI;
using UnityEngine;
using UI.Screens.Common;
using Yarx;
using Yarx.Subjects;

#endregion

namespace ServerSide
{
    /// <summary>
    /// Holds the auth flow state, the linked social identities and the game-server connection, and
    /// is reached elsewhere through command-stream events rather than direct references.
    /// </summary>
    public class AuthServer : LogBase, IDisposable, IComparable
    {
        public const string EVENT_FIGHT_FINISH = "AuthServer.FightFinish";
        public const string EVENT_BONUS_LOG_INFO = "AuthServer.BonusLogInfo";
        public const string EVENT_COMPLETE_BONUS_LOG_INFO = "AuthServer.CompleteBonusLogInfo";
        public const string EVENT_FLUSH_AUTH = "AuthServer.FlushAuth";
        public const string EVENT_RECONNECT_STARTED = "AuthServerBehaviour.reconnect";
        public const string EVENT_RECONNECTED = "AuthServer.reconnected";
        public const string EVENT_USER_INFO_RECEIVED = "AuthServer.EventUserInfoReceived";
        public const string DEVICE_ID_KEY = "deviceId";
        public static string OpenUDID;
        /// <summary>
        /// Upper bound, in seconds, for the delay before ShowLostConnectionScreen reports a lost
        /// connection.
        /// </summary>
        private const float RECONNECT_TIME = 5;

        /// <summary>
        /// Number of failed socket attempts in a row after which ConnectEsrv switches the
        /// connection to HTTP mode.
        /// </summary>
        private const int SOCKET_ATTEMPTS_LIMIT = 3;
        /// <summary>
        /// Appended directly to the server_url from an auth response, so that URL has to supply its
        /// own trailing separator.
        /// </summary>
        private const string AuthPath = "proj/auth.php?format=js";
        private readonly UnityBehavior<UserInfo> _userInfo = new UnityBehavior<UserInfo>(null);
        private readonly EsrvConnection _esrvConnection;
        private readonly ResponseErrorHandler _responseErrorHandler
            = new ResponseErrorHandler("error", "techWorkExpire", "time");
        private readonly SocialController _socialController;
        public readonly UnityBehavior<StateE> State = new UnityBehavior<StateE>(StateE.Disconnected);
        /// <summary>
        /// Auth info per social network, filled by PrepareSocNetAuthInfo. ConnectSocNet,
        /// RelocateSocNet and LinkSocNetWithAuthCache read it with the indexer, so they throw
        /// KeyNotFoundException if the network was never prepared.
        /// </summary>
        private readonly Dictionary<SocialNetsE, SolteLor.MCSAuthInfo> _authCache
            = new Dictionary<SocialNetsE, SolteLor.MCSAuthInfo>();
        /// <summary>
        /// Identities sent as the "auth" block of every request. GetTokenData keys a dictionary by
        /// SocNet, so each SocNet may appear only once.
        /// </summary>
        private readonly List<SocNetId> _socNetIds = new List<SocNetId>();
        /// <summary>
        /// Chooses the "action" that GetAuthRequestJson writes. Connect sets it to Login, FlushAuth
        /// sets it to Flush, and a "register" reply sets it to Registration.
        /// </summary>
        private AuthAction _authAction;
        /// <summary>
        /// Auth responses that arrived before storage and user info were ready. OnStorageLoaded
        /// replays them in arrival order.
        /// </summary>
        private Queue<CachedResponse> _cachedResponses = new Queue<CachedResponse>();
        private bool _debugMode;
        private MrgsBankController _mrgsBankController;
        /// <summary>
        /// Handle of the running ShowLostConnectionScreen coroutine, kept so that a later Reconnect
        /// or MarkAsConnected can stop it.
        /// </summary>
        private IEnumerator _reconnect;
        /// <summary>
        /// User id from before a flush. It is sent as prevUserId with the next login and cleared
        /// once the server answers connect_esrv.
        /// </summary>
        private string _prevUserId;
        /// <summary>
        /// Counts ConnectEsrv attempts since the last success and is reset to zero on success.
        /// </summary>
        private int _socketAttemptsCount;
        /// <summary>
        /// Setting this to true broadcasts EVENT_USER_INFO_RECEIVED through the subscription made
        /// in the constructor.
        /// </summary>
        public UnityBehavior<bool> UserInfoReceived = new UnityBehavior<bool>(false);
        public DateTime LastUserInfoUpdateTime = DateTime.MinValue;
        
        /// <summary>
        /// Seconds accumulated in the Connected state while no response is pending. It is compared
        /// against Settings.PingDelay in Update.
        /// </summary>
        private float _pingTimer;
        private CompositeDisposable _subscriptions;

        #region State

        /// <summary>
        /// The normal path is Disconnected, ConnectingAuth, ConnectEsrv, ConnectingEsrv, Connected.
        /// Update acts only on ConnectEsrv, ConnectingEsrv and Connected.
        /// </summary>
        public enum StateE
        {
            Disconnected,
            ConnectingAuth,
            ConnectEsrv,
            ConnectingEsrv,
            ConnectedEsrv,
            Connected
        }

        #endregion

        /// <summary>
        /// Decides which action name GetAuthRequestJson sends.
        /// </summary>
        private enum AuthAction
        {
            Login = 0,
            Registration = 1,
            Flush = 2,
        }
        
        /// <summary>
        /// When false, Update still processes commands in the Connected state but never sends
        /// pings.
        /// </summary>
        public bool IsPingEnabled = true;

        public AuthServer()
        {
            _logBasePrefix = () => "AuthServer";
            _logBaseAction = LogWarningWithTime;

            _esrvConnection = new EsrvConnection(this);
            _socialController = new SocialController(this);

            // Pushes Disconnected explicitly, so subscribers that attach now see that starting
            // state.
            State.OnNext(StateE.Disconnected);


            // Builds the mobile identity from OpenUDID. On Android the persisted DeviceId is
            // passed as the second argument, where other platforms pass OpenUDID again.
            var socId = SocNetId.MobileId(OpenUDID, Device.IsAndroid() ? DeviceId : OpenUDID);
            var existingBySocNet = _socNetIds.Find(x => x.SocNet == socId.SocNet);
            if (existingBySocNet != null)
                _socNetIds.Remove(existingBySocNet);
            // A Facebook or GameCenter identity is neither added nor followed by the subscription
            // setup below, because the constructor returns here.
            if (socId.SocialNet == SocialNetsE.Facebook
                || socId.SocialNet == SocialNetsE.GameCenter)
                return;
            _socNetIds.Add(socId);
            _subscriptions = new CompositeDisposable();
            // Broadcasts the user-info event only on transitions to true. Emissions of false are
            // ignored.
            _subscriptions.Add(UserInfoReceived.Subscribe(received =>
            {
                if (received)
                {
                    CommandsStreams.Main.OnNext(EVENT_USER_INFO_RECEIVED);
                }
            }));
        }

        public event Action OnConnect;
        public event Action OnDisconnect;

        public UnityBehavior<UserInfo> UserInfo
        {
            get { return _userInfo; }
        }

        public string Uid { get; private set; }
        public static string Country { get; set; }

        public bool DebugMode
        {
            // A debug flag set locally by the auth response wins. Otherwise the current user
            // info's DebugMode decides, and a null user info means false.
            get { return _debugMode ? _debugMode : UserInfo.CurrentValue != null && UserInfo.CurrentValue.DebugMode.CurrentValue; }
            private set { _debugMode = value; }
        }

        public string ConnectionType
        {
            // Reports "http" only for the HttpAmf transport. Every other transport counts as
            // "sock".
            get { return _esrvConnection.Transport == EsrvConnection.TransportE.HttpAmf ? "http" : "sock"; }
        }

        public static string AuthUrl { get; set; }

        public static string DomainName { get; set; }

        private static string Lang { get; set; }

        private static int TimezoneOffset
        {
            get { return Utils.GetTimezoneOffset(); }            
        }

        /// <summary>
        /// The first read stores SystemInfo.deviceUniqueIdentifier in PlayerPrefs, so later reads
        /// return the same id. OnBeforeFlush clears PlayerPrefs, which makes the next read store it
        /// again.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                var id = PlayerPrefs.GetString(DEVICE_ID_KEY);
                if (string.IsNullOrEmpty(id))
                {
                    id = SystemInfo.deviceUniqueIdentifier;
                    PlayerPrefs.SetString(DEVICE_ID_KEY, id);
                    PlayerPrefs.Save();
                }
                return id;
            }
        }

        #region View

        /// <summary>
        /// Sets the default auth URL and its domain. A value from an environment variable overrides
        /// the URL. Country and language are read once, for the whole process.
        /// </summary>
        static AuthServer()
        {
            AuthUrl = "http://" + (DomainName = "auth.game.example") + "/proj/auth.php?format=js";
            AuthUrl = Environment.GetEnvironmentVariable("GAME_AUTH_URL") ?? AuthUrl;
            Country = Utils.GetCountryCode();
            Lang = Utils.GetLanguageCode();
        }

        #endregion

        /// <summary>
        /// Asks the command stream for the current server. The result stays null unless a handler
        /// invokes the callback before OnNext returns.
        /// </summary>
        public static AuthServer Get()
        {
            AuthServer result = null;
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getServer", (Action<UnityBehavior<AuthServer>>) (
                server => result = server.CurrentValue));
            return result;
        }

        #region Connection

        /// <summary>
        /// Starts with a login request. onAuthSuccess runs only on the registration path: if
        /// ProcessAuthData has switched _authAction to Registration, the callback sends a second
        /// auth request and then sets ConnectEsrv. A connect_esrv reply to the login sets
        /// ConnectEsrv itself inside ProcessAuthData, so the callback does nothing.
        /// </summary>
        public void Connect(Action onAuthSuccess = null, Action onAuthError = null)
        {
            State.OnNext(StateE.ConnectingAuth);
            var onRegisterSuccess = new Action(() => { if (State.CurrentValue != StateE.ConnectEsrv && _authAction == AuthAction.Registration) ConnectAuth(() => { State.OnNext(StateE.ConnectEsrv); ActionExtensions.SafeInvoke(onAuthSuccess); }); });
            _authAction = AuthAction.Login;
            ConnectAuth(onRegisterSuccess, onAuthError);
        }
        
        /// <summary>
        /// Wipes all PlayerPrefs but keeps the benchmarked FPS value. The key's presence is checked
        /// before the wipe, because GetInt alone cannot tell a stored 0 from a missing key.
        /// </summary>
        public void OnBeforeFlush()
        {
            var isBenchmarked = PlayerPrefs.HasKey("BENCHMARKED_FPS");
            var fps = PlayerPrefs.GetInt("BENCHMARKED_FPS");
            PlayerPrefs.DeleteAll();
            if (isBenchmarked)
                PlayerPrefs.SetInt("BENCHMARKED_FPS", fps);
        }

        /// <summary>
        /// Works only while Connected. It sends a flushAuth request and remembers the old uid for
        /// the next login. On success it installs a fresh UserInfo, runs the normal Connect flow
        /// and loads the "Loading" scene once that flow reports success.
        /// </summary>
        public void FlushAuth()
        {
            if (State.CurrentValue != StateE.Connected) return;
            CommandsStreams.Main.OnNext(EVENT_FLUSH_AUTH);
            State.OnNext(StateE.ConnectingAuth);
            _prevUserId = Uid;
            _authAction = AuthAction.Flush;
            var onFlushSuccess = new Action(() =>
            {
                UserInfo.OnNext(new UserInfo(_mrgsBankController));
                Connect(() =>
                {
                    ProxySceneLoader.Instance.LoadScene("Loading");
                });
            });
            ConnectAuth(onFlushSuccess);
        }

        /// <summary>
        /// With no linked identities, no request is sent: the state drops to Disconnected and
        /// onAuthError runs, if one was given.
        /// </summary>
        private void ConnectAuth(Action onAuthSuccess, Action onAuthError = null)
        {
            if (_socNetIds.Count == 0)
            {
                Debug.LogWarning("SocNetIds is empty!");
                State.OnNext(StateE.Disconnected);
                onAuthError.SafeInvoke();
            }
            else
                DoConnectStage(onAuthSuccess, onAuthError);
        }

        /// <summary>
        /// The HTTP request runs off the main thread. Both callbacks hop back through
        /// DoOnMainThread before they touch State or UI.
        /// </summary>
        private void DoConnectStage(Action onAuthSuccess, Action onAuthError)
        {
            var json = GetAuthRequestJson();
            var request = new HttpRequestInThread {Url = AuthUrl};

            // Errors reset the state to Disconnected, show the connection-lost flow, call
            // onAuthError and stop the request. OnHttpResponse also uses this handler for parse
            // failures.
            Action<string> onError = errorMsg =>
            {
                DoOnMainThread.Instance.InvokeAsync(() =>
                {
                    Debug.LogError("ERROR ConnectAuth " + errorMsg + " AuthUrl=" + AuthUrl);
                    State.OnNext(StateE.Disconnected);
                    CommandsStreams.Main.OnNext("ConnectionScreensController.ConnectionLost");
                    ActionExtensions.SafeInvoke(onAuthError);
                });
                request.Stop();
            };
            request.OnError = onError;

            request.OnSuccess = response =>
            {
                DoOnMainThread.Instance.InvokeAsync(() => OnHttpResponse(response, onAuthSuccess, onError));
                return null;
            };

            request.Start(json, HttpRequestInThread.ModeE.SingleShot, false);
        }

        /// <summary>
        /// Sends a flushAuth action through MakeRequest and returns the raw response without going
        /// through OnHttpResponse.
        /// </summary>
        public IPromise<string> Flush()
        {
            return MakeRequest("flushAuth");
        }

        public IPromise<string> Register()
        {
            return MakeRequest("register");
        }

        #endregion

        #region Social

        /// <summary>
        /// Stores the received auth info in _authCache, replacing any earlier entry. Failures are
        /// only logged.
        /// </summary>
        public IPromise PrepareSocNetAuthInfo(SocialNetsE socialNet)
        {
            return socialNet.WhenAuthInfoReceived()
                .Then(authInfo =>
                {
                    Debug.Log(Utils.F("Received {0} authInfo: {1}", socialNet, authInfo.ToString()));
                    Utils.SetValueAlways(_authCache, socialNet, authInfo);
                })
                .Catch(Debug.LogException);
        }

        /// <summary>
        /// The socnet is unlinked before the request, so the request's auth block leaves it out.
        /// The token travels inside data instead. On success any entry for that network is removed
        /// and one built from the cached auth info is added.
        /// </summary>
        public IPromise<string> ConnectSocNet(SocialNetsE socialNet)
        {
            Debug.Log(Utils.F("AuthServer.ConnectSocNet {0}", socialNet));
            var data = new Dictionary<string, object>
            {
                {"socnet", socialNet.GetNetIdServer()},
                {"request", new Dictionary<string, object>
                    {{"access_token", socialNet.GetFirstToken(_authCache[socialNet])}}
                }
            };
            Debug.Log(Utils.F("data socnet {0}", data["socnet"]));
            UnlinkSocNet(socialNet);
            var p = MakeRequest("connect_socnet", data).Then(_ =>
            {
                var socId = _socNetIds.Find(id => id.SocialNet == socialNet);
                if (socId != null)
                    _socNetIds.Remove(socId);
                LinkSocNetWithAuthCache(socialNet);
            });
            return p;
        }

        /// <summary>
        /// Like ConnectSocNet, but it names the target uid and does not re-link the network
        /// afterwards, so after this call the network stays absent from _socNetIds.
        /// </summary>
        public IPromise<string> RelocateSocNet(SocialNetsE socialNet, string newUserId)
        {
            Debug.Log(Utils.F("start relocate socnet {0} from {1} to {2}",
                socialNet, Uid, newUserId));

            var data = new Dictionary<string, object>
            {
                {"uid", newUserId},
                {"socnet", socialNet.GetNetIdServer()},
                {"request", new Dictionary<string, object>
                    {{"access_token", socialNet.GetFirstToken(_authCache[socialNet])}}
                }
            };

            UnlinkSocNet(socialNet);
            return MakeRequest("relocate", data);
        }

        /// <summary>
        /// Removes only the first identity matching the network. With at most one entry per
        /// network, that is all of them.
        /// </summary>
        public void UnlinkSocNet(SocialNetsE socialNet)
        {
            var socId = _socNetIds.Find(id => id.SocialNet == socialNet);
            if (socId != null)
            {
                _socNetIds.Remove(socId);
            }
        }
        
        /// <summary>
        /// Steps in order: refresh the auth info, replace the identity with one built from that
        /// fresh token so the request authenticates with it, send disconnect_socnet, then drop the
        /// identity.
        /// </summary>
        public IPromise<string> DisconnectSocNet(SocialNetsE socialNet)
        {
            Debug.Log(Utils.F("DisconnectSocNet {0}", socialNet));
            var data = new Dictionary<string, object>
            {
                {"socnet", socialNet.GetNetIdServer()}
            };

            var promise = PrepareSocNetAuthInfo(socialNet)
                .Then(() => UnlinkSocNet(socialNet))
                .Then(() => LinkSocNetWithAuthCache(socialNet))
                .Then(() => MakeRequest("disconnect_socnet", data))
                .Then(resp => UnlinkSocNet(socialNet));
            return promise;
        }

        private void LinkSocNetWithAuthCache(SocialNetsE socialNet)
        {
            _socNetIds.Add(
                socialNet.GetSocialNetId(
                    socialNet.GetFirstToken(
                        _authCache[socialNet])));
        }

        /// <summary>
        /// Produces, for example, {socNetA: {tokenName: token}}. A token is added only when both
        /// its name and its value are non-null. Null identities are pruned first.
        /// </summary>
        private Dictionary<string, object> GetTokenData()
        {
            _socNetIds.RemoveAll(id => id == null);
            var data = new Dictionary<string, object>();
            foreach (var socId in _socNetIds)
            {
                var socNetsAuthData = new Dictionary<string, object>();
                if (socId.Token1Name != null && socId.Token1 != null)
                    socNetsAuthData.Add(socId.Token1Name, socId.Token1);
                if (socId.Token2Name != null && socId.Token2 != null)
                    socNetsAuthData.Add(socId.Token2Name, socId.Token2);
                data.Add(socId.SocNet, socNetsAuthData);
            }
            return data;
        }
        #endregion

        /// <summary>
        /// Posts an action with the common auth, locale, version and platform fields. The promise
        /// resolves with the raw response string on the main thread, or rejects with an Exception
        /// that carries the error text.
        /// </summary>
        public IPromise<string> MakeRequest(string action, Dictionary<string, object> data = null)
        {
            Debug.Log(Utils.F("MakeRequest {0}", action));
            return new Promise<string>((resolve, reject) =>
            {
                var request = new HttpRequestInThread
                {
                    Url = AuthUrl,
                    OnError = error => DoOnMainThread.Instance.InvokeAsync(() => reject(new Exception(error))),
                    OnSuccess = response =>
                    {
                        DoOnMainThread.Instance.InvokeAsync(() =>
                        {
                            if (ConsoleManager.NetworkLoggingEnabled)
                            {
                                ConsoleManager.LogResponseData(response, "auth.php");
                            }
                            resolve(response);
                        } );
                        return null;
                    }
                };
                var jsonData = new Dictionary<string, object>
                {
                    {"auth", GetTokenData()},
                    {"action", action},
                    {"country", Country},
                    {"lang", Lang},
                    {"version", GetVersion()},
                    {"platform", Utils.GetPlatformName()}
                };
                // The "data" key is present only when a payload was given.
                if (data != null)
                    jsonData.Add("data", data);

                var json = Json.Serialize(jsonData);
                if (ConsoleManager.NetworkLoggingEnabled)
                {
                    ConsoleManager.LogRequestData(json, "auth.php");
                }
                request.Start(json, HttpRequestInThread.ModeE.SingleShot, false);
            });
        }

        /// <summary>
        /// Server-reported errors make result false, which skips onSuccess without calling onError.
        /// Responses that arrive before storage and user info exist are queued and still count as
        /// success here.
        /// </summary>
        private void OnHttpResponse(string response, Action onSuccess, Action<string> onError)
        {

            var result = true;
            if (ConsoleManager.NetworkLoggingEnabled)
            {
                ConsoleManager.LogResponseData(response, "auth.php");
            }
            try
            {
                var json = (Dictionary<string, object>) Json.Deserialize(response);
                if (_responseErrorHandler.ProcessErrors(json))
                {
                    result = false;
                }
                else if (ShouldCacheResponse())
                {
                    // May redirect AuthUrl and start loading storage before the response is
                    // parked.
                    TryStartLoadStorage(json);
                    CachedResponse cachedResponse = 
                        new CachedResponse
                        {
                            OnError = onError,
                            OnSuccess = onSuccess,
                            Response = response
                        };
                    _cachedResponses.Enqueue(cachedResponse);
                }
                else
                {
                    result = ProcessAuthData(json);
                }
            }
            catch (Exception e)
            {
                // A parse or processing failure goes to onError, and result false keeps onSuccess
                // from running as well.
                result = false;
                onError(Utils.F("ConnectAuth respond parse error : {0} RESPOND = {1} {2}",
                    e.Message, response, e.StackTrace));
            }
            if (onSuccess != null && result)
            {
                onSuccess();
            }
        }

        /// <summary>
        /// True while storage is not loaded or user info has not been created yet. OnStorageLoaded
        /// creates the user info before it replays the queue.
        /// </summary>
        private bool ShouldCacheResponse()
        {
            return Storage.GetStorage() == null || UserInfo.CurrentValue == null;
        }

        private void TryStartLoadStorage(Dictionary<string, object> json)
        {

            string configUrl = JsonUtils.JsonTryGet<string>("config_url", json);
            string serverUrl = JsonUtils.JsonTryGet<string>("server_url", json);
            // A non-empty server_url moves every later request to that host. The path is appended
            // directly to the unescaped URL.
            if (serverUrl != null && serverUrl.IsNonEmpty())
            {
                DomainName = serverUrl.Remove("http://");
                AuthUrl = WWW.UnEscapeURL(serverUrl) + AuthPath;
            }
            // Passes -1 when the response has no build_timestamp.
            int buildTimestamp = JsonUtils.JsonTryGet("build_timestamp", json, -1);
            // ShouldCacheResponse is checked again so that storage is requested only while it is
            // still missing.
            if (configUrl != null && ShouldCacheResponse())
            {
                CommandsStreams.Main.OnNext("AuthServerBehaviour.loadStorage", configUrl, buildTimestamp);
            }
        }

        /// <summary>
        /// Runs only the first time, while user info is null. It hands storage to the connection,
        /// creates the user info and then replays the queued responses. With user info now set, a
        /// replay is processed directly as long as Storage.GetStorage() returns storage.
        /// </summary>
        public void OnStorageLoaded(Storage storage)
        {
            Debug.Log("Process cached responses");
            if (UserInfo.CurrentValue == null)
            {
                _esrvConnection.SetStorage(storage);
                if (_mrgsBankController == null)
                {
                    _mrgsBankController = MrgsBankController.Instance();
                }
                
                UserInfo.OnNext(new UserInfo(_mrgsBankController));
                // Each replay goes through OnHttpResponse, so the success and error callbacks
                // captured at request time still fire.
                while (_cachedResponses.Count > 0)
                {
                    CachedResponse response = _cachedResponses.Dequeue();
                    OnHttpResponse(response.Response, response.OnSuccess, response.OnError);
                }
            }
        }

        /// <summary>
        /// Always returns true. The uid defaults to "unknown", the debug flag defaults to false,
        /// and a missing action ends processing without any state change.
        /// </summary>
        private bool ProcessAuthData(Dictionary<string, object> json)
        {
            Uid = JsonUtils.JsonTryGet("cid", json, "unknown");
            DebugMode = JsonUtils.JsonTryGet("debug", json, false);
            var action = JsonUtils.JsonTryGet<string>("action", json);

            if (action == null) return true;
            switch (action)
            {
                // The success callback from Connect sees this flag and re-sends the auth request
                // as a registration.
                case "register":
                    _authAction = AuthAction.Registration;
                    break;
                case "connect_esrv":
                    _prevUserId = null;
                    // Hands the whole response to the connection, then sets ConnectEsrv so that
                    // the next Update calls ConnectEsrv.
                    _esrvConnection.Connect(json);
                    State.OnNext(StateE.ConnectEsrv);
                    break;
                default:
                    Debug.LogError(string.Format("Unknown auth action: {0}", action));
                    break;
            }
            
            return true;
        }

        /// <summary>
        /// Adds prevUserId to a login request only after a flush. Registration adds the timezone
        /// offset.
        /// </summary>
        private string GetAuthRequestJson()
        {
            var request = new Dictionary<string, object>
            {
                {"auth", GetTokenData()},
                {"country", Country},
                {"lang", Lang},
                {"version", GetVersion()},
                {"platform", Utils.GetPlatformName()}
            };

            switch (_authAction)
            {
                case AuthAction.Login:
                    request.Add("action", "login");
                    if (!string.IsNullOrEmpty(_prevUserId)) 
                        request.Add("prevUserId", _prevUserId);
                    break;
                case AuthAction.Registration:
                    request.Add("action", "register");
                    request.Add("timezoneOffset", TimezoneOffset);
                    break;
                case AuthAction.Flush:
                    request.Add("action", "flushAuth");
                    break;
            }

            return Json.Serialize(request);
        }

        /// <summary>
        /// Keeps only the segment after the last dot: "1.4.217" becomes "217". A version with no
        /// dot is returned whole, because LastIndexOf gives -1.
        /// </summary>
        private string GetVersion()
        {
            var vers = Application.version;
            return vers.Substring(vers.LastIndexOf('.')+1);
        }

        /// <summary>
        /// Update calls this each frame spent in ConnectEsrv. Success sets Connected and zeroes the
        /// counter. Failure returns to ConnectEsrv, so the next frame retries, and from the third
        /// failure on the connection is put into HTTP mode.
        /// </summary>
        private void ConnectEsrv()
        {
            _socketAttemptsCount += 1;
            State.OnNext(StateE.ConnectingEsrv);
            Action<Dictionary<string, object>> onSuccess = json =>
            {
                Debug.Log("ConnectEsrv success Connected");
                if (OnConnect != null)
                    OnConnect();
                State.OnNext(StateE.Connected);
                _socketAttemptsCount = 0;
            };

            Action<string> onError = errorMsg =>
            {
                Debug.LogError("ConnectEsrv error " + errorMsg);
                State.OnNext(StateE.ConnectEsrv);
                if (_socketAttemptsCount >= SOCKET_ATTEMPTS_LIMIT)
                {
                    _esrvConnection.SetHttpMode();
                }
            };

            _esrvConnection.Auth(Country, Lang, onSuccess, onError);
        }

        public void Close()
        {
            _esrvConnection.Close();
        }

        #region Update skill

        /// <summary>
        /// Sends experience and rating together in one SetUserInfoCommand.
        /// </summary>
        public void UpdateExperience(int newExpValue, int newRating)
        {
            var skillList = new List<SkillInfo>
            {
                new SkillInfo("EXPERIENCE", newExpValue),
                new SkillInfo("RATING", newRating)
            };
            UpdateSkills(skillList);
        }

        public void UpdateSkill(string name, int value, Action onSuccess = null)
        {
            var skillList = new List<SkillInfo> {new SkillInfo(name, value)};
            UpdateSkills(skillList, onSuccess);
        }

        /// <summary>
        /// All user-info updates go out through the "sendCommand" event rather than straight to the
        /// connection. Only success is reported to the caller, and errors are only logged.
        /// </summary>
        public void UpdateSkills(List<SkillInfo> skillList, Action onSuccess = null)
        {
            var skillsCommand = new SetUserInfoCommand(skillList)
            {
                OnSuccess = data => onSuccess.SafeInvoke(),
                OnError = Debug.Log
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", skillsCommand);
        }

        #endregion

        #region Update user currency

        /// <summary>
        /// The dictionary is passed to the command unchanged. Success is ignored and errors are
        /// logged.
        /// </summary>
        public void UpdateUserMoney(Dictionary<int, float> moneyDict)
        {
            var command = new SetUserInfoCommand(moneyDict)
            {
                OnSuccess = data => { }, OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        #endregion

        #region Update user missions

        public void UpdateUserMissions(Dictionary<int, int> missions)
        {
            var command = new SetUserInfoCommand(missions)
            {
                OnSuccess = data => { }, OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        /// <summary>
        /// Uses the SetItemsCommand factory instead of the constructor.
        /// </summary>
        public void UpdateUserItems(Dictionary<int, int> items)
        {
            var command = SetUserInfoCommand.SetItemsCommand(items);
            command.OnSuccess = data => { };
            command.OnError = Debug.LogError;
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        #endregion

        #region User tasks

        public void CompleteUserTasks(IEnumerable<UserTask> tasks)
        {
            var command = new SetUserInfoCommand(tasks)
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        /// <summary>
        /// Reads the bonus id from loaded storage settings, so it needs Storage to be available.
        /// </summary>
        public void CompleteAllTechnologies()
        {
            var command = new AddBonusCommand(Storage.GetStorage().Settings.LearnTechnologiesBonus.Id);
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        #endregion

        #region Reset terrors cooldown

        public void ResetTerrorsCooldown()
        {
            var command = new SetUserInfoCommand
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };
            command.ResetTerrorsCooldown(1);
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        #endregion
        
        #region Esrv

        /// <summary>
        /// Coroutine: after the configured timeout it asks which screen is active and reconnects
        /// unless the lost-connection screen is already shown.
        /// </summary>
        public IEnumerator OnTimeout()
        {
            yield return new WaitForSeconds(Storage.GetStorage().Settings.ReconnectTimeout);
            CommandsStreams.Main.OnNext<Action<ScreenType>>("UIManager.getActiveScreen", ReconnectIfNeeded);
        }

        private void ReconnectIfNeeded(ScreenType stype)
        {
            if (stype != ScreenType.LostConnection)
            {
                Reconnect();
            }
        }

        /// <summary>
        /// Called once per frame. ConnectEsrv starts an attempt, and both the ConnectingEsrv and
        /// Connected states pump queued commands. The ping timer advances only in Connected, with
        /// pinging enabled and no response pending.
        /// </summary>
        public void Update()
        {
            switch (State.CurrentValue)
            {
                case StateE.ConnectEsrv:
                    ConnectEsrv();
                    break;
                case StateE.ConnectingEsrv:
                    _esrvConnection.ProcessCommands();
                    break;
                case StateE.Connected:
                    _esrvConnection.ProcessCommands();
                    if (IsPingEnabled && !_esrvConnection.IsWaitingResponse)
                    {
                        _pingTimer += Time.GameTime.DeltaTime;
                        // SendPing resets the timer, so pings go out at most once per PingDelay of
                        // idle time.
                        if (_pingTimer > Storage.GetStorage().Settings.PingDelay) SendPing();
                    }
                    break;
            }
        }

        public void Dispose()
        {
            _esrvConnection.Close();
            UserInfo.CurrentValue.Dispose();
            _socialController.Dispose();
        }

        /// <summary>
        /// A null or non-AuthServer argument sorts before this instance (returns 1). Otherwise
        /// servers are ordered by an ordinal comparison of Uid.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as AuthServer;
            return other == null ? 1 : string.Compare(Uid, other.Uid, StringComparison.Ordinal);
        }

        /// <summary>
        /// Passes a game command to the connection. The sync flag is forwarded unchanged.
        /// </summary>
        public void Handle(GameCommandBase command, bool sync)
        {
            _esrvConnection.HandleEsrvCommand(command, sync);
        }

        public void SendPing()
        {
            var pingCommand = new PingCommand
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", pingCommand);
            ResetPingTimer();
        }

        public void ResetPingTimer()
        {
            _pingTimer = 0;
        }

        #region Reconnect

        /// <summary>
        /// Starts the reconnect, then breaks any running story sequence.
        /// </summary>
        public void ReconnectWithSplashScreen()
        {
            Reconnect();
            CommandsStreams.Main.OnNext("StoryController.EventBreakStory");
        }

        /// <summary>
        /// Opens the Connecting screen only if it is not already the active one.
        /// </summary>
        public static void SplashScreenForReconnect()
        {
            CommandsStreams.Main.OnNext("StoryController.EventBreakStory");
            CommandsStreams.Main.OnNext<Action<ScreenType>>("UIManager.getActiveScreen", screenType =>
            {
                if (screenType == ScreenType.Connecting) return;

                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.Connecting, false, Utils.WrapToContext(true));
            });
        }

        /// <summary>
        /// Before auth has finished, it restarts the whole Connect flow. Otherwise it re-enters
        /// ConnectingEsrv, resets the connection and restarts the lost-connection timer, stopping
        /// any previous one first so that only one is running.
        /// </summary>
        public void Reconnect()
        {
            Debug.Log("AuthServer.Reconnect");
            if (State.CurrentValue == StateE.ConnectingAuth || State.CurrentValue == StateE.Disconnected)
            {
                Connect();
            }
            else
            {
                State.OnNext(StateE.ConnectingEsrv);

                if (_reconnect != null)
                    DoOnMainThread.Instance.Stop(_reconnect);
                _esrvConnection.OnReconnect();
                _reconnect = ShowLostConnectionScreen();
                DoOnMainThread.Instance.StartCoroutine(_reconnect);
            }
            CommandsStreams.Main.OnNext(EVENT_RECONNECT_STARTED);
        }

        /// <summary>
        /// While the connection's promise is still pending, the close is deferred and happens only
        /// if that promise is rejected. Otherwise the connection closes now and the state goes to
        /// Disconnected.
        /// </summary>
        public void Disconnect()
        {
            Debug.Log("AuthServer.Disconnect");
            var p = _esrvConnection.WhenConnected();
            if (p != null && p.CurState == PromiseState.Pending)
            {
                p.Catch(exception =>
                {
                    _esrvConnection.Close();
                    State.OnNext(StateE.Disconnected);
                });
            }
            else
            {
                _esrvConnection.Close();
                State.OnNext(StateE.Disconnected);
            }
        }

        /// <summary>
        /// Waits min(5, ReconnectTimeout) minus 0.1 seconds, for example 2.9 s when the timeout is
        /// 3. It then waits for any scene load to finish and reports the loss only if the state is
        /// still not Connected.
        /// </summary>
        private IEnumerator ShowLostConnectionScreen()
        {
            yield return new WaitForSeconds(Mathf.Min(RECONNECT_TIME, Storage.GetStorage().Settings.ReconnectTimeout) - 0.1f);
            while (ProxySceneLoader.Instance.LoadingScene != null)
            {
                yield return null;
            }
            if (State.CurrentValue != StateE.Connected)
            {
                CommandsStreams.Main.OnNext("ConnectionScreensController.ConnectionLost");
            }
        }

        /// <summary>
        /// Cancels the pending lost-connection coroutine and restarts ping timing from zero before
        /// it announces the reconnect.
        /// </summary>
        public void MarkAsConnected()
        {
            State.OnNext(StateE.Connected);

            if (_reconnect != null)
            {
                DoOnMainThread.Instance.Stop(_reconnect);
                _reconnect = null;
            }

            ResetPingTimer();
            CommandsStreams.Main.OnNext(EVENT_RECONNECTED);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the command is the awaited
        /// response or is anywhere in the send queue.
        /// </summary>
        public bool HasCommandInQueue(string commandEvent)
        {
            Func<CommandBase, bool> equalCommand = command => command.CommandEvent == commandEvent;
            return _esrvConnection.IsWaitingResponse
                   && _esrvConnection.WaitingResponse.CommandEvent == commandEvent
                   || _esrvConnection.CommandsToSend.Any(equalCommand);
        }

        #endregion
        #endregion

        /// <summary>
        /// Resolves at once if the state already matches. Otherwise it subscribes and unsubscribes
        /// on the first matching emission.
        /// </summary>
        public static IPromise WaitForState(UnityBehavior<StateE> behaviour, StateE state)
        {
            return new Promise((resolve, reject) =>
            {
                if (behaviour.CurrentValue == state)
                {
                    resolve();
                    return;
                }

                // A one-slot array lets the callback reach the subscription that Subscribe
                // returns, so the callback can dispose it.
                IDisposable[] subscription = new IDisposable[1];
                subscription[0] = behaviour.Subscribe(newState =>
                {
                    if (newState != state)
                        return;

                    resolve();
                    Utils.DisposeAndSetNull(ref subscription[0]);
                });
            });
        }
    }
}
