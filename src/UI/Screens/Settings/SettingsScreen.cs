/*
 * Drives the settings screen: it shows the player's id, keeps the Facebook and platform social
 * buttons in step with login state, runs the connect and disconnect flows, and reports graphics
 * changes. Awake subscribes to commands on CommandsStreams.Main for language toggling, quality and
 * FPS changes and tab switches. It also asks for the notification state so it can track the
 * support exclamation mark. All of these subscriptions live in one CompositeDisposable released in
 * OnDestroy. The async flows shown here go through ShowLoadingWhile, which shows the loader and
 * refreshes the buttons via UpdateButtonsState once the work succeeds; account collisions reported
 * by the auth server open the AnotherAccount screen with a callback for each choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using JetBrains.Annotations;
using SolteLor;
using MiniJSON;
using RSG;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using Tools;
using UI.Notifications;
using UI.Screens;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;
using Storage = ServerData.Storage;
using UiScreen = UI.Screens.UiScreen;
using Assets.Scripts.ServerData;

namespace UI.Screens.Settings
{
    [UiScreen(Type = ScreenType.Settings)]
    public class SettingsScreen : MonoBehaviour
    {
        /// <summary>
        /// Public command name: OnClick publishes it and Awake subscribes
        /// SwitchStateLanguageSelection to it, so any sender of this command toggles the language
        /// panel.
        /// </summary>
        public const string SWITCH_LANGUAGE_SELECTION_STATE = "SettingsScreen.SwitchStateLanguageSelection";

        private const string QUALITY_LEVEL_ANIMATOR_INT = "GraphicState";
        private const string OPEN_LANGUAGE_ANIMATOR_BOOL = "isShowLang";
        private const string ID_PHRASE = "Settings_Id";

        /// <summary>
        /// Holds the last isOn value written to each button animator through SaveAnimatorValue, one
        /// entry per animator. OnTabUpdated writes them all again after a tab switch.
        /// </summary>
        private readonly Dictionary<Animator, bool> _animatorCache = new Dictionary<Animator, bool>();

        [SerializeField] private Animator _animator;
        [SerializeField] private Text _idLabel;
        [SerializeField] private SetPhrase _socialHint;
        [SerializeField] private Animator _platformButton;
        [SerializeField] private Animator _facebookButton;
        [SerializeField] private Text _platformNickname;
        [SerializeField] private Text _facebookNickname;
        [SerializeField] private GameObject _supportExclamationMark;
        [SerializeField] private List<GameObject> _additionalContent;

        private CompositeDisposable _subscriptions;
        private Storage _storage;

        private void Awake()
        {
            // Created before the OnNext at the end of Awake, because OnEventGetState adds its own
            // subscription to this collection when it is called back.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(SWITCH_LANGUAGE_SELECTION_STATE, SwitchStateLanguageSelection),
                CommandsStreams.Main.Subscribe<ChangeQualityButton.QualityType>("ChangeQualityButton.onSelected", OnQualitySelected),
                CommandsStreams.Main.Subscribe(TabController.EVENT_TAB_UPDATED, OnTabUpdated),
                CommandsStreams.Main.Subscribe<int>(ChangeFpsToggle.EVENT_FPS_SETTINGS_TOGGLED, OnFpsUpdated)
            };

            _socialHint.UpdatePhrase(SocialNetsE.Facebook.GetNetIdMR(), Device.Platform.GetNetIdMR());
            // Keeps a storage that is already assigned and otherwise fetches the shared one;
            // OnEnable and OnAuthorizationFailed read it.
            _storage = _storage ?? Storage.GetStorage();

            // Sends a callback rather than a value: whoever handles EVENT_GET_STATE calls
            // OnEventGetState with the current center state.
            CommandsStreams.Main.OnNext<Action<CenterNotificationDependency.CenterState>>(CenterNotificationDependency.EVENT_GET_STATE, OnEventGetState);
        }

        private void OnTabUpdated()
        {
            // Runs when TabController announces a tab switch, one frame after it changes tabs, and
            // restores every stored button state on its animator.
            foreach (var keyValuePair in _animatorCache)
            {
                keyValuePair.Key.SetBool(Animations.IS_ON_PARAMETER, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Both records and applies the value, so that OnTabUpdated can restore it later on buttons
        /// whose tab has been shown again.
        /// </summary>
        private void SaveAnimatorValue(Animator animator, bool value)
        {
            _animatorCache.SetValueAlways(animator, value);
            animator.SetBool(Animations.IS_ON_PARAMETER, value);
        }

        void OnEnable()
        {
            var id = UserInfo.GetUserInfo().UserId.CurrentValue;
            var idPhrase = GeneratorUtils.GetPhrase(Storage.GetStorage(), ID_PHRASE);
            // The user id is inserted into the localized Settings_Id phrase through Utils.F.
            _idLabel.text = Utils.F(idPhrase, id);
            // UpdateButtonsState runs now, and ShowLoadingWhile runs it a second time once this
            // promise succeeds.
            ShowLoadingWhile(UpdateButtonsState());
            // The extra content is shown only when the storage settings flag allows it, and the
            // flag is checked again on every enable.
            _additionalContent.ForEach(go => go.SetVisible(_storage.Settings.ShowAddtionalSettings));
        }

        /// <summary>
        /// Each chain catches its own rejection and switches its button off, so a failed login or
        /// nickname fetch marks the button off instead of failing the returned promise. Within a
        /// chain the button is marked on before the nickname is fetched, and a nickname failure
        /// turns it off again.
        /// </summary>
        private IPromise UpdateButtonsState()
        {
            var facebookPromise = SocialController.WhenIsLoggedIn(SocialNetsE.Facebook)
                .Then(() => SaveAnimatorValue(_facebookButton, true))
                .Then(() => GetUserAndSetText(MCSFacebook.Instance, _facebookNickname))
                .Catch(_ => SaveAnimatorValue(_facebookButton, false));

            // Without Google Play Services the platform button is forced off, and only the
            // Facebook result is waited for.
            if (!AndroidUtils.IsGooglePlayServicesAvailable())
            {
                SaveAnimatorValue(_platformButton, false);
                return facebookPromise;
            }

            var platformPromise = SocialController.WhenIsLoggedIn(Device.Platform)
                .Then(() => SaveAnimatorValue(_platformButton, true))
                .Then(() => GetUserAndSetText(MCSGoogleGames.Instance, _platformNickname))
                .Catch(_ => SaveAnimatorValue(_platformButton, false));

            return Promise.All(platformPromise, facebookPromise);
        }

        /// <summary>
        /// Wraps the callback-based GetCurrentUser in a promise. Success writes the user's full
        /// name into the text field and resolves, and the error callback rejects with the
        /// exception, which the caller's Catch turns into an off button.
        /// </summary>
        private IPromise GetUserAndSetText(SolteLor.SolteLor instance, Text textfield )
        {
            return new Promise((resolve, reject) =>
            {
                instance.GetCurrentUser((social, user) =>
                {
                    textfield.text = user.FullName;
                    resolve();
                }, (social, exception) => reject(exception));
                
            });
        }
        
        [UsedImplicitly]
        public void OnFbConnectButtonClick()
        {
            CheckAndConnect(SocialNetsE.Facebook);
        }

        [UsedImplicitly]
        public void OnPlatformConnectButtonClick()
        {
            // With services available the connect flow starts at once. Otherwise it waits for the
            // platform login check to settle either way, and starts the flow only if services have
            // become available by then.
            if (AndroidUtils.IsGooglePlayServicesAvailable())
            {
                CheckAndConnect(SocialNetsE.GooglePlay);
            }
            else
            {
                SocialController.WhenIsLoggedIn(SocialNetsE.GooglePlay).Finally(() =>
                {
                    if (AndroidUtils.IsGooglePlayServicesAvailable())
                        CheckAndConnect(SocialNetsE.GooglePlay);
                });
            }
        }

        /// <summary>
        /// A connect starts only when the network is not already logged in, because the connect
        /// chain is built inside the Catch of the login check. The chain connects on the device,
        /// prepares auth info, asks the auth server to link the network and then checks the
        /// response. Failures show a notification, and the button states are refreshed at the end
        /// in every case.
        /// </summary>
        private void CheckAndConnect(SocialNetsE socialNet)
        {
            var promise = Promise.Resolved();

            SocialController.WhenIsLoggedIn(socialNet)
                .Catch((ex) => //если ошибка авторизации, 
                {
                    promise = SocialController.ConnectToSocNet(socialNet)
                        .Then(() => AuthServer.Get().PrepareSocNetAuthInfo(socialNet))
                        .Then(() => AuthServer.Get().ConnectSocNet(socialNet))
                        .Then(response => { CheckAccountCollisions(socialNet, response); })
                        .Catch(OnAuthorizationFailed())
                        .Finally(() => UpdateButtonsState());
                });
            ShowLoadingWhile(promise);
        }

        /// <summary>
        /// The response is parsed as a JSON object. Without an "error" key the link succeeded and
        /// is only logged; the two known error codes open the AnotherAccount screen.
        /// </summary>
        private void CheckAccountCollisions(SocialNetsE socialNet, string response)
        {
            Debug.Log(Utils.F("SettingsScreen.CheckAccountCollisions {0} {1}", socialNet, response));

            var dict = (Dictionary<string, object>) Json.Deserialize(response);

            if (!dict.ContainsKey("error"))
            {
                Debug.Log(Utils.F("success connect socnet {0} in authServer ", socialNet));
            }
            else
            {
                var error = dict["error"].ToString();
                var anotherUser = new AnotherUser();

                Debug.Log(Utils.F("ConnectSocNet error: {0}", error));

                // The other of the two networks: connecting Facebook gives Device.Platform, and
                // connecting any other network gives Facebook.
                var anotherSocNet = socialNet == SocialNetsE.Facebook ? Device.Platform : SocialNetsE.Facebook;
                object context;

                switch (error)
                {
                    // The network already belongs to the user described in conflict_user. The
                    // first callback switches to that user: it shows the reconnect splash, logs
                    // out of and unlinks the other network, then relocates to the user id it
                    // receives. The second keeps the current account, logs out of the network just
                    // connected and refreshes the buttons.
                    case "ERROR_USER_LOGIN_CONFLICT":
                        anotherUser.Parse(dict["conflict_user"] as Dictionary<string, object>);
                        context = Utils.WrapToContext(anotherUser, new List<Action<string>>
                        {
                            (newUserId) =>
                            {
                                AuthServer.SplashScreenForReconnect();
                                SocialController.Logout(anotherSocNet)
                                    .Then(() => AuthServer.Get().UnlinkSocNet(anotherSocNet))
                                    .Then(() => SocialController.Relocate(newUserId, socialNet));
                            },
                            (_) => SocialController.Logout(socialNet).Then(() => UpdateButtonsState())
                        }, new List<SocialNetsE> { socialNet });
                        // The network is marked before the AnotherAccount screen opens, and it is
                        // also passed in the context.
                        SocialController.MarkSocnetAsNeedToLogout(socialNet);
                        UIManager.OpenScreen(ScreenType.AnotherAccount, context);
                        break;
                    // Offers the same two choices, but anotherUser stays unparsed and the switch
                    // path ends in FlushAndRelocate, ignoring its string argument, instead of
                    // relocating to a given id.
                    case "ERROR_SOCNET_EXISTS":
                        var onAnotherAccountChosen = new List<Action<string>>
                        {
                            (_) => SocialController.Logout(anotherSocNet)
                                .Then(() => AuthServer.Get().UnlinkSocNet(anotherSocNet))
                                .Then(() => SocialController.FlushAndRelocate(socialNet)),
                            (_) => SocialController.Logout(socialNet).Then(() => UpdateButtonsState()), 
                        };
                        
                        SocialController.MarkSocnetAsNeedToLogout(socialNet);
                        context = Utils.WrapToContext(anotherUser, onAnotherAccountChosen, new List<SocialNetsE> { socialNet });
                        UIManager.OpenScreen(ScreenType.AnotherAccount, context);
                        break;
                    // Any other error code is only logged; no screen opens, and the buttons are
                    // refreshed by the caller's Finally.
                    default:
                        Debug.LogError(error);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a handler so it can be passed directly to Catch. The handler shows a localized
        /// failure notification and logs the exception message.
        /// </summary>
        private Action<Exception> OnAuthorizationFailed()
        {
            return (exception) =>
            {
                Notification.Show(GeneratorUtils.GetPhrase(_storage, "Settings_AutorizationFailed"), Notification.NotificationScreenType.Notification);
                Debug.LogError(exception.Message);
            };
        }

        [UsedImplicitly]
        public void OnFbDisconnectButtonClick()
        {
            // Order matters: SocialExitScreen runs the first action from its exit button and the
            // last from its disconnect button. Exit only logs out, while disconnect calls
            // Disconnect, and each runs under the loader.
            var buttons = new List<Action>
            {
                () => ShowLoadingWhile(SocialController.Logout(SocialNetsE.Facebook)),
                () => ShowLoadingWhile(SocialController.Disconnect(SocialNetsE.Facebook))
            };

            UIManager.OpenScreen(ScreenType.SocialExit, Utils.WrapToContext(buttons));
        }

        [UsedImplicitly]
        public void OnPlatformDisconnectButtonClick()
        {
            // Same two actions in the same order as the Facebook version, for the device platform
            // network.
            var buttons = new List<Action>
            {
                () => ShowLoadingWhile(SocialController.Logout(Device.Platform)),
                () => ShowLoadingWhile(SocialController.Disconnect(Device.Platform))
            };
            UIManager.OpenScreen(ScreenType.SocialExit, Utils.WrapToContext(buttons));
        }

        /// <summary>
        /// The loader is keyed by this screen. HideLoader sits in Finally so the loader also hides
        /// on failure, while the button refresh runs only on success.
        /// </summary>
        private void ShowLoadingWhile(IPromise promise)
        {
            LoaderScreenController.ShowLoader(this);
            promise.Then(() => UpdateButtonsState())
                .Finally(() => LoaderScreenController.HideLoader(this));
        }

        private void OnDestroy()
        {
            // Also disposes the support flag subscription that OnEventGetState added after Awake.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnQualitySelected(ChangeQualityButton.QualityType type)
        {
            // The animator receives the enum value as an int.
            _animator.SetInteger(QUALITY_LEVEL_ANIMATOR_INT, (int) type);
            // The stat uses the level read back from QualitySettingsController and the current app
            // FPS, not the enum that arrived.
            SendStat(QualitySettingsController.GetQualityLevel(), FpsTargetManager.GetAppFps());
        }

        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext(SWITCH_LANGUAGE_SELECTION_STATE);
        }

        private void SwitchStateLanguageSelection()
        {
            // Flips the current animator bool, so each command alternately opens and closes the
            // language panel.
            _animator.SetBool(OPEN_LANGUAGE_ANIMATOR_BOOL, !_animator.GetBool(OPEN_LANGUAGE_ANIMATOR_BOOL));
        }

        private void OnEventGetState(CenterNotificationDependency.CenterState state)
        {
            // Added to _subscriptions so it is disposed with the rest in OnDestroy; the mark
            // follows every value the flag publishes.
            _subscriptions.Add(state.SupportTicketNotificationManager.HasNewAnsweredSupportTicket.Subscribe(OnTicketsUpdated));
        }

        private void OnTicketsUpdated(bool hasNewTickets)
        {
            _supportExclamationMark.SetActive(hasNewTickets);
        }
        
        [UsedImplicitly]
        public void OnCommunityButtonClick()
        {
            Application.OpenURL(UserInfo.GetUserInfo().GetCommunityUrl());
        }

        [UsedImplicitly]
        public void OnSiteButtonClick()
        {
            Application.OpenURL(Storage.GetStorage().SocialSettings.SiteUrl.Url);
        }
        
        [UsedImplicitly]
        public void OnSupportButtonClick()
        {
            MRGS.MRGSObdeLorSupport.getInstance().Secret = "YOUR_SUPPORT_SECRET";
            MRGS.MRGSObdeLorSupport.getInstance().show();
        }
        
        private void OnFpsUpdated(int fps)
        {
            // The FPS comes from the toggle event, and the quality level is read fresh at this
            // point.
            var quality = QualitySettingsController.GetQualityLevel();
            SendStat(quality, fps);
        }

        /// <summary>
        /// Builds a graphics settings stat command and hands it to whoever sends commands on
        /// EVENT_SEND_COMMAND.
        /// </summary>
        private void SendStat(int quality, int fps)
        {
            var command = StatBaseCommand.CreateGraphicsSettingsStat(quality, fps);
            CommandsStreams.Main.OnNext<GameCommandBase>(AuthServerBehaviour.EVENT_SEND_COMMAND, command);
        } 
    }
}
