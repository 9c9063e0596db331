/*
 * Handles the account's link to Facebook and Google Play. It checks whether a network is logged
 * in, logs in or out, and runs the server-side relocate and flush sequences through AuthServer. An
 * instance subscribes to the parallel-session and quit events and performs any logout that was
 * flagged for startup. A PlayerPrefs key remembers which network should be logged out at the next
 * start. Logout clears that key once it matches the network being logged out.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using SolteLor;
using RSG;
using UI.Screens.FightPrepare;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Application = UnityEngine.Application;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace ServerSide
{
    public class SocialController : IDisposable
    {
        /// <summary>
        /// Holds the server id of at most one network. A later MarkSocnetAsNeedToLogout call
        /// overwrites it.
        /// </summary>
        public const string PREFS_LOGOUT_ON_STARTUP = "SocialController.PrefsLogoutOnStartup";
        public const string EVENT_APPLICATION_QUIT = "SocialController.EventApplicationQuit";

        private AuthServer _authServer;
        private static Action _onSuccess;

        private CompositeDisposable _subscriptions;
        
        public SocialController(AuthServer authServer)
        {
            _authServer = authServer;
            _subscriptions = new CompositeDisposable();
            // Both subscriptions are kept in _subscriptions so that Dispose removes them.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("EsrvConnection.EventParallelSessionDetected", OnParallelSessionDetected));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_APPLICATION_QUIT, OnEventApplicationQuit));
            // Runs on every construction, so a network flagged earlier is logged out before the
            // controller is used.
            LogoutSocnetIfNeed();
        }

        private void OnEventApplicationQuit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Drops the server link, then opens the popup with a context built from false.
        /// </summary>
        private void OnParallelSessionDetected()
        {
            AuthServer.Get().Disconnect();
            UIManager.OpenScreen(
                ScreenType.ParallelSessionPopup,
                Utils.WrapToContext(false));
        }

        /// <summary>
        /// Steps run strictly in order. The link is reconnected only after the move to the new user
        /// id, and the connection screens are told to continue only after the state reaches
        /// Connected. A rejection skips every later step.
        /// </summary>
        public static void Relocate(string newUserId, SocialNetsE socialNet)
        {
            var authServer = AuthServer.Get();
            authServer
                .PrepareSocNetAuthInfo(socialNet)
                .Then(() => authServer.RelocateSocNet(socialNet, newUserId))
                .Then(_ => authServer.Disconnect())
                .Then(_ => authServer.Reconnect())
                .Then(_ => AuthServer.WaitForState(authServer.State, AuthServer.StateE.Connected))
                .Then(() => AuthServerBehaviour.GetConnectionScreensController().OnBaseSceneLoaded());
        }

        /// <summary>
        /// The network is unlinked before the flush. After that the account is registered again and
        /// the network is reconnected, and FirstMission is tried only once the state is Connected
        /// again.
        /// </summary>
        public static void FlushAndRelocate(SocialNetsE socNet)
        {
            AuthServer.SplashScreenForReconnect();
            var authServer = AuthServer.Get();
            authServer.OnBeforeFlush();
            authServer.UnlinkSocNet(socNet);
            authServer
                .Flush()
                .Then(_ => authServer.Register())
                .Then(_ => authServer.ConnectSocNet(socNet))
                .Then(_ => authServer.Disconnect())
                .Then(_ => authServer.Reconnect())
                .Then(_ => AuthServer.WaitForState(authServer.State, AuthServer.StateE.Connected))
                .Then(() => FirstMission.TryShow(UserInfo.GetUserInfo()));
        }

        /// <summary>
        /// Facebook answers synchronously with an already settled promise. Google Play settles
        /// later through its callback. For any other value the returned promise is never settled
        /// here.
        /// </summary>
        public static IPromise WhenIsLoggedIn(SocialNetsE socialNet)
        {
            var promise = new Promise();
            switch (socialNet)
            {
                case SocialNetsE.Facebook:
                    return MCSFacebook.Instance.IsLoggedIn()
                        ? Promise.Resolved()
                        : Promise.Rejected(new Exception("Facebook disconnected"));
                case SocialNetsE.GooglePlay:
                    MCSGoogleGames.Instance.IsLoggedInAsync(value =>
                    {
                        Debug.Log(">>> MCSGoogleGames.Instance.IsLoggedInAsync " + value);
                        if (value)
                        {
                            promise.Resolve();
                        }
                        else
                        {
                            promise.Reject(new Exception("GooglePlay disconnected"));
                        }
                    });
                    break;
            }

            return promise;
        }

        /// <summary>
        /// Starts a login only when the network reports it is not logged in. The returned promise
        /// follows that login's success or failure.
        /// </summary>
        public static IPromise ConnectToSocNet(SocialNetsE socialNet)
        {
            var promise = new Promise();
            WhenIsLoggedIn(socialNet)
                .Then(() =>
                    {
                        promise.Resolve();
                    })
                .Catch(isLoggedOutException =>
                    {
                        Debug.Log( Utils.F("SocialController.ConnectToSocNet {0}", socialNet));
                        socialNet.GetSolteLorInstance().Login(
                            _ =>
                            {
                                Debug.Log( Utils.F("SocialController.ConnectToSocNet success login to {0}", socialNet));
                                promise.Resolve();
                            },
                            (_, ex) =>
                            {
                                Debug.Log( Utils.F("SocialController.ConnectToSocNet failed login to {0}, exp {1}", socialNet, ex.Message));
                                promise.Reject(ex);
                            });
                    });
            return promise;
        }

        /// <summary>
        /// A network that is not logged in counts as already disconnected and resolves at once.
        /// Otherwise the server unlink runs first, then the local logout, and a failure in either
        /// rejects the result.
        /// </summary>
        public static IPromise Disconnect(SocialNetsE socialNet)
        {
            var promise = new Promise();
            
            WhenIsLoggedIn(socialNet)
                .Then(() =>
                      {
                          var p = AuthServer.Get().DisconnectSocNet(socialNet)
                              .Then(_ =>
                              {
                                  return Logout(socialNet);
                              })
                              .Then(() => promise.Resolve())
                              .Catch(exception =>
                                {
                                    Debug.Log(exception.Message);
                                    promise.Reject(exception);
                                });
                          
                          return p;
                      })
                .Catch(exception =>
                {
                    promise.Resolve();
                })
                ;
            return promise;
        }

        /// <summary>
        /// Always resolves, whether or not the network was logged in.
        /// </summary>
        public static IPromise Logout(SocialNetsE socialNet)
        {
            Debug.Log(Utils.F("Logout {0}", socialNet));
            var promise = new Promise();
            WhenIsLoggedIn(socialNet)
                .Then(() =>
                {
                    switch (socialNet)
                    {
                        case SocialNetsE.Facebook:
                            MCSFacebook.Instance.Logout();
                            break;
                        case SocialNetsE.GooglePlay:
                            MCSGoogleGames.Instance.Logout();
                            break;
                    }
                    Debug.Log(Utils.F("Logout complete {0}", socialNet));
                    promise.Resolve();
                })
                .Catch(exception =>
                {
                    promise.Resolve();
                });
            // Runs before the logged-in check completes, so the startup flag is cleared even while
            // the logout itself is still pending.
            MarkSocnetAsLoggedOut(socialNet);
            return promise;
        }

        /// <summary>
        /// Clears the flag only when it names this network. A flag for another network is kept.
        /// </summary>
        public static void MarkSocnetAsLoggedOut(SocialNetsE socialNet)
        {
            var socNet = PlayerPrefs.GetString(PREFS_LOGOUT_ON_STARTUP, string.Empty);
            if (socNet != socialNet.GetNetIdServer())
            {
                return;
            }
            PlayerPrefs.DeleteKey(PREFS_LOGOUT_ON_STARTUP);
            PlayerPrefs.Save();
        }

        public static void MarkSocnetAsNeedToLogout(SocialNetsE socialNet)
        {
            PlayerPrefs.SetString(PREFS_LOGOUT_ON_STARTUP, socialNet.GetNetIdServer());
            PlayerPrefs.Save();
        }

        public static void LogoutSocnetIfNeed()
        {
            var socialNetIdSerever = PlayerPrefs.GetString(PREFS_LOGOUT_ON_STARTUP, string.Empty);
            // An empty or unknown stored id maps to Unknown, and then nothing is logged out.
            var socialNet = SocialNetsExt.GetFromServerId(socialNetIdSerever);
            if (socialNet != SocialNetsE.Unknown)
            {
                Logout(socialNet);
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Resolves as soon as any net is logged in, and rejects only once every net has rejected.
        /// </summary>
        public static IPromise WhenAnySocialNetIsConnected()
        {
            // Fixed at Facebook and Google Play, so the empty check below cannot trigger with this
            // list.
            var socialNets = GetAvailableSocialNets();
            var whenConnected = socialNets.ConvertAll(WhenIsLoggedIn);
            if (whenConnected.Count == 0)
            {
                return Promise.Rejected(new Exception("Social nets is empty"));
            }
            var result = new Promise();
            // Example: if Facebook rejects and Google Play then resolves, the result resolves. If
            // both reject, the result rejects with the exception that arrived second.
            var remaining = whenConnected.Count;
            var settled = false;
            foreach (var p in whenConnected)
            {
                p.Then(() =>
                    {
                        if (settled) return;
                        settled = true;
                        result.Resolve();
                    })
                    .Catch(ex =>
                    {
                        remaining--;
                        // The settled flag keeps a late rejection, after a resolve, from settling
                        // the result a second time.
                        if (settled || remaining > 0) return;
                        settled = true;
                        result.Reject(ex);
                    });
            }
            return result;
        }
        
        private static List<SocialNetsE> GetAvailableSocialNets()
        {
            return new List<SocialNetsE>
            {
                SocialNetsE.Facebook,
                SocialNetsE.GooglePlay,
            };
        }
    }
}
