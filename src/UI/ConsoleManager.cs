/*
 * Runs an in-game developer console: a MonoBehaviour that stays hidden until a gesture opens it,
 * then shows tabbed pages of diagnostics and controls that edit player data, start fights and
 * toggle battle modes. Start launches a coroutine that polls each frame until the auth server has
 * user info; it then either deactivates the object when debug mode is off or calls Init, which
 * fills the editor tabs and subscribes to command streams and mode flags. Update runs gesture
 * detection, the FPS counter and the live labels every frame, and OnGUI draws either the
 * scrollable log or a small status overlay. Log output from the Unity log callback is stored as
 * colour-tagged lines in _logLines. Most actions are sent as named messages on the CommandsStreams
 * buses or as calls on the AuthServer instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using Assets.Scripts.UI;
using ImageEffects;
using JetBrains.Annotations;
using Network;
using Network.Client;
using Network.Client.Consumable;
using Newtonsoft.Json;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.Time;
using UI.Screens;
using UI.Screens.Mail;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using UI.Screens.FightPrepare;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI
{
    public class ConsoleManager : MonoBehaviour
    {
        /// <summary>
        /// Pairs a tab's selector button with its content object; SetActiveTab matches tabs by the
        /// Tab object, and Init and OnGUI look at Type.
        /// </summary>
        [Serializable]
        public class TabObject
        {
            public GameObject Button;
            public GameObject Tab;
            public TabType Type;
        }

        /// <summary>
        /// Cycled by OnChangeAssetsLoadingMode, which relies on there being exactly two members for
        /// its modulo 2.
        /// </summary>
        public enum AssetsLoadingMode
        {
            Local,
            AssetBundles
        }

        /// <summary>
        /// Init looks up FxScenes to hide that tab, and OnGUI and SetActiveTab check for Log to
        /// decide whether to draw or scroll the log.
        /// </summary>
        public enum TabType
        {
            Common,
            Log,
            Graphic,
            Base,
            IAP,
            Battle,
            Mission,
            ImportExport,
            FxScenes
        }

        /// <summary>
        /// Name of a console event; the command stream subscriptions in this class do not subscribe
        /// to it.
        /// </summary>
        public const string EVENT_FINISH_TUTORIAL = "ConsoleManager.FinishTutorial";
        /// <summary>
        /// Init subscribes HideConsoleView to this event on the Debug stream, so other code can
        /// close the console.
        /// </summary>
        public const string EVENT_HIDE_CONSOLE = "ConsoleManager.EventHideConsole";
        /// <summary>
        /// PlayerPrefs key for the sensitivity value, written by UpdateSensitivity with a default
        /// of 1 when unset.
        /// </summary>
        public const string SENSITIVITY_KEY = "Sensitivity";
        public const int TERROR_TEST_POINT = 2988;

        // ReSharper disable once InconsistentNaming
        public UnityEngine.GameObject StartTab;
        public UnityEngine.UI.Text UserIdLabel;
        public UnityEngine.UI.Text TimeScaleLabel;
        public UnityEngine.UI.Text BuildNumberLabel;
        public UnityEngine.UI.Text LocalTimeLabel;
        public UnityEngine.UI.Text ClientIpLabel;
        public UnityEngine.UI.Text HostnameLabel;
        public UnityEngine.UI.Text PingLabel;
        public UnityEngine.UI.Text DataTransferLabel;
        public UnityEngine.UI.Text ReconnectOnApplicationFocusLabel;

        public UnityEngine.UI.Text CurrentFpsLabel;
        public UnityEngine.UI.Text MinFpsLabel;
        public UnityEngine.UI.Text MaxFpsLabel;
        public UnityEngine.UI.Text RamLabel;
        public UnityEngine.UI.Text VertCountLabel;
        public UnityEngine.UI.Text BatchCountLabel;
        public UnityEngine.UI.Text SpcLabel;
        public UnityEngine.UI.Text TextureFormatLabel;
        public UnityEngine.UI.Text DPILabel;
        public UnityEngine.UI.Text ScreenSizeLabel;
        public UnityEngine.UI.Text QualitySettingsLabel;
        public UnityEngine.UI.Text BlitTargetName;
        public UnityEngine.UI.Text CamerasInfo;

        /// <summary>
        /// Shows either the selected logged blit result or, while shadow-map drawing is on, the
        /// shadow camera's target texture; its colour is switched between white and black to show
        /// or blank it.
        /// </summary>
        public UnityEngine.UI.RawImage BlitTarget;

        /// <summary>
        /// Inspector-assigned tab list; SetActiveTab and HideConsoleView iterate it, so every entry
        /// needs both Button and Tab set.
        /// </summary>
        public List<TabObject> Tabs = new List<TabObject>();
        public static bool EnableHQVideo = false;
        /// <summary>
        /// Broadcast by DisableDebug whenever the OnGUI overlay is switched, starting as true to
        /// match onGuiEnabled.
        /// </summary>
        public static readonly UnityBehavior<bool> GuiDebugInfoEnabled = new UnityBehavior<bool>(true);
        // No control of this console turns video mode on, so it stays off.
        public static readonly UnityBehavior<bool> VideoModeEnabled = new UnityBehavior<bool>(false);

        /// <summary>
        /// When false, OnGUI returns at once, hiding both the log view and the status overlay.
        /// </summary>
        [SerializeField] private bool onGuiEnabled = true;

        [SerializeField] private Toggle _logBulletHitsToogle;
        [SerializeField] private Toggle _showPlayerDamageToogle;
        [SerializeField] private Toggle _increaseDamageLabelsSize;
        [SerializeField] private Transform _consumablesEditorLayout;
        [SerializeField] private Transform _missionsListLayout;
        /// <summary>
        /// Cache of small money icons filled in UpdateMoneyEditorView; each field looks up its own
        /// icon by code right after adding it.
        /// </summary>
        private readonly List<ItemIcon> _icons = new List<ItemIcon>();

        public Text ImmortalButtonLabel;
        public Text OneShotButtonLabel;
        public Text BlankShotButtonLabel;
        public Text EndlessAmmoButtonLabel;
        public Text NetworkLoggingButtonLabel;
        public Text ErrorPopupButtonLabel;
        public Text SaveTutorialProgressLabel;

        [SerializeField] private Text _assetsLoadingModeLabel;
        [SerializeField] private Text OnGuiEnabledLabel;
        [SerializeField] private Text _enableHQVideoLabel;

        public InputField ScienceExperienceInputField;
        public InputField ExperienceInputField;
        public InputField RatingInputField;
        public InputField PopulationInputField;
        public InputField ReputationInputField;
        public InputField MasteryInputField;
        public InputField LeadershipInputField;

        public UpdatableConsoleField ItemPrefab;
        public Transform ItemsRoot;
        public GameObject WeaponItemPrefab;
        public Transform WeaponListRoot;

        public Transform EventLogLayout;
        public GameObject ConsoleLogItemPrefab;
        public GameObject PopupPrefab;

        [SerializeField] private ConsoleMissionItem _missionListItemPrefab;
        [SerializeField] private ContainerManager _terrorsContainer;
        [SerializeField] private ContainerManager _fxScenesContainer;
        [SerializeField] private UpdatableConsoleField _sensitivityField;

        // ReSharper disable once InconsistentNaming
        [SerializeField] private Sprite _defaultButton;
        [SerializeField] private Sprite _activeButton;
        [SerializeField] private Color _defaultColor;
        [SerializeField] private Color _activeColor;

        /// <summary>
        /// Read by OnLogEventReceived: errors and exceptions open the error popup when this is set
        /// or when the user's debug mode is on.
        /// </summary>
        public static bool ErrorPopupEnabled;

        /// <summary>
        /// Per-finger start and end times for DetectTripleTouch; cleared whenever no finger or more
        /// than three fingers are down.
        /// </summary>
        private readonly List<TouchState> _touchStates = new List<TouchState>();
        private Vector2 _secondPressPos;

        private Vector2 _currentSwipe;
        /// <summary>
        /// Public 32-slot buffer; AddDragVelocity leaves it untouched and GetDragVelocity returns 0
        /// without reading it.
        /// </summary>
        public static float[] DragVelocityBuffer = new float[32];

        public const float UP_SCALE_DAMAGE_LABELS = 4f;
        private AuthServer _authServer;
        private UserInfo _userInfo;
        private Vector2 _firstPressPos = Vector2.zero;
        private CompositeDisposable _subscriptions;
        private CompositeDisposable _moneySubscriptions;
        /// <summary>
        /// Money code to its editor field, built once by UpdateMoneyEditorView and used by
        /// UpdateMoney and OnMoneyCountChange to read and write the values.
        /// </summary>
        private Dictionary<int, UpdatableConsoleField> _updatableMoneyFields;
        private Storage _storage;
        /// <summary>
        /// The tab last matched in SetActiveTab; Initialize reactivates it after HideConsoleView
        /// has turned all tabs off, and OnGUI checks its Type.
        /// </summary>
        private TabObject _currentTab;
        private Vector2 _firstTouchPos;
        private bool _shouldDrawShadowMap = false;
        /// <summary>
        /// Set at the end of Init; OnGUI draws the log only after this, once the subscriptions and
        /// tabs exist.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set by ToggleCanvasView; UpdateDynamicContent and OnGUI skip their work while the
        /// console is hidden.
        /// </summary>
        private bool _consoleIsActive;
        /// <summary>
        /// Number of log lines drawn at once; ScrollDownEventLog uses half of it and
        /// ProcessLogScroll divides the log area by it to get the line height.
        /// </summary>
        private readonly int _screenHeightInLines = 40;
        /// <summary>
        /// Committed index of the first visible log line, kept between 0 and the line count when a
        /// scroll drag ends.
        /// </summary>
        private int _logScrollOffset;
        /// <summary>
        /// Uncommitted scroll in lines from the current drag; OnGUI adds it to _logScrollOffset so
        /// the view follows the finger before the drag ends.
        /// </summary>
        private int _offsetDiff;
        /// <summary>
        /// In pixels: a swipe only counts if the finger starts within this distance of the left
        /// screen edge.
        /// </summary>
        private const float SwipeTreshhold = 100f;
        /// <summary>
        /// Every captured log line, already wrapped in a colour tag; AddMessageToLog replaces the
        /// array with a longer one on each call.
        /// </summary>
        private string[] _logLines = new string[0];
        private float _frameCount = 0;
        private float _dt = 0.0f;
        /// <summary>
        /// FPS samples per second; UpdateFpsCounter recomputes _fps once each 1/4 second.
        /// </summary>
        private float _updateRate = 4.0f;
        private float _fps;
        private float _minFpsValue = float.MaxValue;
        private float _maxFpsValue = float.MinValue;
        private readonly GUIStyle _logGuiStyle = new GUIStyle();
        private float _swipeDistanceByAxisX;
        private string _serverName;
        private float _time;
        private PopupController _popupController;
        /// <summary>
        /// Index into GraphicsDebugger.LastLoggedBlits of the blit being shown, moved by the next
        /// and previous buttons and reset by ClearGraphicsDebugLog.
        /// </summary>
        private int _displayedBlitResultIndex;
        /// <summary>
        /// Blit count seen last frame; UpdateGraphicsTabContent reloads the texture only when the
        /// count changes.
        /// </summary>
        private int _lastLoggedBlitsCount;

        private Camera _shadowCamera;
        private ConsolePresetController _consolePresetController;

        /// <summary>
        /// Mode flags shared as static behaviours: the button handlers flip them, and the
        /// subscriptions set up in Init turn each change into a cheat message and a label update.
        /// </summary>
        public static Yarx.Subjects.UnityBehavior<bool> ImmortalModeEnabled =
            new Yarx.Subjects.UnityBehavior<bool>(false);

        public static Yarx.Subjects.UnityBehavior<bool> OneShotModeEnabled =
            new Yarx.Subjects.UnityBehavior<bool>(false);

        public static Yarx.Subjects.UnityBehavior<bool> BlankShotModeEnabled =
            new Yarx.Subjects.UnityBehavior<bool>(false);

        public static Yarx.Subjects.UnityBehavior<bool> EndlessAmmoModeEnabled =
            new Yarx.Subjects.UnityBehavior<bool>(false);

        /// <summary>
        /// Defaults to Local, the enum's zero value, until OnChangeAssetsLoadingMode changes it.
        /// </summary>
        public static AssetsLoadingMode LoadingMode { get; private set; }

        /// <summary>
        /// Loaded from PlayerPrefs in Start and flipped and saved by SaveTutorialProgressButton.
        /// </summary>
        public static bool DisableTutorialSaving { get; private set; }

        /// <summary>
        /// Проверка прохождения обучения. 
        /// </summary>
        public static bool IsTutorialSkiped
        {
            // True only when SkipTutorialAndUpdateButtons has stored 1 under this key.
            get { return PlayerPrefs.GetInt("IsTutorialSkiped") == 1; }
        }

        private void Awake()
        {
            _logGuiStyle.fontSize = 20;
            // Registered in Awake rather than in Init, so log messages are collected from the
            // start, before the auth server is known.
            Application.RegisterLogCallback(OnLogEventReceived);
        }

        private void Start()
        {
            // Restores the stored tutorial-saving choice before the label is drawn; a missing key
            // reads as 0, so saving stays enabled.
            DisableTutorialSaving = PlayerPrefs.GetInt("DisableTutorialSaving") == 1;
            UpdateSaveTutorialLabel();

            gameObject.SetVisible(false, true);
            // StartTab must be the Tab of one of the Tabs entries; otherwise _currentTab stays
            // null and the Type check at the end of SetActiveTab throws.
            SetActiveTab(StartTab);
            // Init cannot run here because the auth server and user info may not be ready yet;
            // StartImpl waits for them.
            StartCoroutine(StartImpl());
            DPILabel.text = "DPI: " + Mathf.RoundToInt(QualitySettingsController.GetGameDPI()) + ", UNITY DPI:" + Screen.dpi;
            Vector2 resolution = QualitySettingsController.GetResolution(true);

            _consolePresetController = this.GetComponentInChildren<ConsolePresetController>(true);
        }

        public static bool ShowPlayerDamageLabels { get; private set; }
        public static bool ShouldUpScaleDamageLabels { get; private set; }

        public static void SampleTime(string message)
        {
            // Writes the message with Time.realtimeSinceStartup in a green rich-text tag, so
            // timings can be compared in the log.
            Debug.Log(string.Format("<color=green>{0}, timestamp: {1}</color>", message, Time.realtimeSinceStartup));
        }

        private void Update()
        {
            // Gesture detection runs every frame, even while the console is hidden, because it is
            // how the console gets opened.
            ProcessGestures();
            UpdateFpsCounter();
            UpdateDynamicContent();
        }

        /// <summary>
        /// Turns a vertical one-finger drag into a line offset. With a 1080 px screen the log area
        /// is 972 px and a line is 972 / 40 = 24.3 px; a finger moved 243 px up gives deltaY = -243
        /// and _offsetDiff = 10, so the view moves ten lines further into the log.
        /// </summary>
        private void ProcessLogScroll()
        {
            float lineHeight = LogContentHeight / _screenHeightInLines;

            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    _firstTouchPos = touch.position;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    float deltaY = _firstTouchPos.y - touch.position.y;
                    _offsetDiff = -Mathf.RoundToInt(deltaY / lineHeight);
                }
                else if (touch.phase == TouchPhase.Ended && _firstTouchPos != Vector2.zero)
                {
                    // The drag is committed only when the finger lifts; until then OnGUI shows
                    // _logScrollOffset plus _offsetDiff without changing the stored offset.
                    _logScrollOffset += _offsetDiff;
                    _offsetDiff = 0;
                    // Clamps to the line count rather than the last index, so the view can scroll
                    // past the last line until it is empty.
                    _logScrollOffset = Mathf.Clamp(_logScrollOffset, 0, _logLines.Length);
                }
            }
        }

        private float LogContentHeight
        {
            // The log takes the lower 90% of the screen height; OnGUI places its label at
            // Screen.height minus this value.
            get { return Screen.height * 0.9f; }
        }

        /// <summary>
        /// Polls once per frame: asks the main stream for the auth server, picks up its user info
        /// once, and finishes when UserInfoReceived is true. Without debug mode the whole console
        /// object is deactivated, so no gesture can open it later.
        /// </summary>
        private IEnumerator StartImpl()
        {
            while (true)
            {
                // The callback fills _authServer only if something on the stream answers
                // "AuthServerBehaviour.getServer"; until then the checks below fail and the loop
                // tries again next frame.
                CommandsStreams.Main.OnNext<Action<UnityBehavior<AuthServer>>>("AuthServerBehaviour.getServer",
                    (server =>
                    {
                        Invs.Inv(server != null, "server != null");
                        if (server != null)
                        {
                            _authServer = server.CurrentValue;
                        }
                    }));

                // _userInfo is taken once and kept, so a later change of the server's UserInfo
                // value is not picked up here.
                if (_userInfo == null && _authServer != null && _authServer.UserInfo != null)
                {
                    _userInfo = _authServer.UserInfo.CurrentValue;
                }

                if (_authServer != null && _userInfo != null && _authServer.UserInfoReceived.CurrentValue)
                {
                    if (!_authServer.DebugMode)
                    {
                        Debug.Log("DebugMode disabled");
                        gameObject.SetActive(false);
                        yield break;
                    }

                    Init();
                    yield break;
                }

                yield return null;
            }
        }

        private string GetUID()
        {
            // Used for the user ID label and the overlay; "Unknown" appears until StartImpl has
            // found the auth server.
            return _authServer != null ? _authServer.Uid : "Unknown";
        }

        /// <summary>
        /// Runs once, after user info exists; every step below reads _userInfo or the storage.
        /// _initialized is set last so OnGUI does not draw the log before the subscriptions are in
        /// place.
        /// </summary>
        private void Init()
        {
            SetErrorPopupEnabled(false);

            // The FxScenes tab button and page are hidden here right away, whatever the build.
            var storyTab = Tabs.Find(tab => tab.Type == TabType.FxScenes);
            if (storyTab != null)
            {
                storyTab.Button.gameObject.SetActive(false);
                storyTab.Tab.gameObject.SetActive(false);
            }


            UpdateDynamicTabsContent();
            _consolePresetController.Init();

            // ReSharper disable 4 PossibleNullReferenceException
            _userInfo.AllWeapons.Subscribe(OnWeaponsChanged);
            _userInfo.Money.Subscribe(OnMoneyCountChange);

            // Shortens the domain name for the overlay by removing a fixed prefix and the end
            // given to RemoveEnds.
            _serverName = AuthServer.DomainName.Replace("game-", string.Empty).RemoveEnds(".ext.example");

            // Every subscription added to this set is disposed in OnDestroy.
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitData>("Connector.unitInit", OnUnitInit));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("Connector.exit", OnExitBattle));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Bullet>("Bullet.Finish", OnBulletFinish));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("AuthServer.FlushAuth", OnFlushAuth));
            _subscriptions.Add(CommandsStreams.Debug.Subscribe(EVENT_HIDE_CONSOLE, HideConsoleView));
            _subscriptions.Add(OneShotModeEnabled.Subscribe(OnOneShotModeChanged));
            _subscriptions.Add(BlankShotModeEnabled.Subscribe(OnBlankShotModeChanged));
            _subscriptions.Add(ImmortalModeEnabled.Subscribe(OnImmortalModeChanged));
            _subscriptions.Add(EndlessAmmoModeEnabled.Subscribe(OnEndlessAmmoModeChanged));

            _initialized = true;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Hides the console by making its CanvasGroup invisible and non-interactive rather than
        /// deactivating the object, so Update keeps running for gesture detection; the parent
        /// Image's raycastTarget is switched with it so it stops catching input while hidden.
        /// </summary>
        private void ToggleCanvasView(bool state)
        {
            _consoleIsActive = state;

            var canvasGroup = GetComponent<CanvasGroup>();
            var image = GetComponentInParent<Image>();

            canvasGroup.alpha = state ? 1 : 0;
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
            image.raycastTarget = state;
        }

        /// <summary>
        /// Called on every detected open gesture, so the network labels and the consumables list
        /// are rebuilt on each opening.
        /// </summary>
        public void ShowConsoleView()
        {
            ToggleCanvasView(true);
            UpdateWeaponView();
            UpdateStaticTabsContent();
            UpdateConsumablesView(Unit.GetPlayerUnit());
            StartCoroutine(Initialize());
        }

        /// <summary>
        /// Waits one frame before scrolling the log to its end, re-initialising presets and
        /// reactivating the current tab, which HideConsoleView turned off.
        /// </summary>
        private IEnumerator Initialize()
        {
            yield return null;
            UpdateEventLogHeight();
            ScrollDownEventLog();
            _consolePresetController.Init();
            _currentTab.Tab.SetActive(true);
        }

        public void HideConsoleView()
        {
            ToggleCanvasView(false);
            // Deactivates every tab page; Initialize turns the current one back on the next time
            // the console opens.
            Tabs.ForEach(tabObject => tabObject.Tab.SetActive(false));
        }

        /// <summary>
        /// Highlights the matching button with the active sprite and colour and resets the others.
        /// Only the matched tab becomes _currentTab and has its RectTransform assigned as the
        /// content of the first ScrollRect found below this object.
        /// </summary>
        public void SetActiveTab(GameObject tab)
        {
            Tabs.ForEach(tabObject =>
            {
                var active = tab == tabObject.Tab;

                tabObject.Button.GetComponent<Image>().sprite = active ? _activeButton : _defaultButton;
                tabObject.Button.GetComponentInChildren<Text>().color = active ? _activeColor : _defaultColor;
                tabObject.Tab.SetActive(active);

                if (active == false)
                {
                    return;
                }

                _currentTab = tabObject;

                ScrollRect scroll = GetComponentInChildren<ScrollRect>();
                scroll.content = tabObject.Tab.GetComponent<RectTransform>();
            });

            if (_currentTab.Type == TabType.Log)
            {
                // For the Log tab the scroll to the newest lines is run through a coroutine, as
                // the log view expects.
                StartCoroutine(Utils.CreateEnumerator(ScrollDownEventLog));
            }
        }

        public void ShowErrorPopup(string message)
        {
            ShowErrorPopup(message, null, null);
        }

        /// <summary>
        /// The popup is created under the console's parent on first use and reused afterwards; each
        /// call re-enables it and replaces its message and button callbacks.
        /// </summary>
        public void ShowErrorPopup(string message, UnityAction okeyCallback, UnityAction cancelCallback = null)
        {
            if (_popupController == null)
            {
                GameObject go = Instantiate(PopupPrefab, transform.parent, false);
                _popupController = go.GetComponent<PopupController>();
            }

            _popupController.gameObject.SetActive(true);
            _popupController.SetMessage(message);
            _popupController.SetupButtons(okeyCallback, cancelCallback);
        }

        private void UpdateStaticTabsContent()
        {
            UpdateCommonTabContent();
            UpdateNetworkTabContent();
        }

        /// <summary>
        /// Refreshes the per-frame labels only while the console is visible.
        /// </summary>
        private void UpdateDynamicContent()
        {
            if (!_consoleIsActive)
            {
                return;
            }

            LocalTimeLabel.text = string.Format("LOCAL TIME: <b>{0}</b>", DateTime.Now.ToLongTimeString());

            var ping = "Unknown";
            int received = 0;
            int sent = 0;
            if (NetworkManager.singleton != null && NetworkManager.singleton.client != null)
            {
                int t;
                // GetStatsIn and GetStatsOut fill several out values; only the byte totals
                // (received and sent) are kept, and the other outputs go into the throwaway t and
                // t2.
                NetworkManager.singleton.client.GetStatsIn(out t, out received);
                int t2;
                NetworkManager.singleton.client.GetStatsOut(out t, out t2, out sent, out t2);
                ping = string.Format("{0} ms", NetworkManager.singleton.client.GetRTT());
            }

            // Integer division by 1024 rounds down, so 5000 bytes shows as 4 kb.
            DataTransferLabel.text = string.Format("DATA TRANSFER (in/out): <b>{0}/{1} (kb)</b>", received / 1024,
                sent / 1024);
            PingLabel.text = string.Format("PING: <b>{0}</b>", ping);
            TimeScaleLabel.text = string.Format("Time Scale = {0}", Time.timeScale);

            // While shadow-map drawing is on, the blit preview is pointed at the shadow camera's
            // target texture each frame.
            if (_shouldDrawShadowMap && _shadowCamera != null)
            {
                var rt = _shadowCamera.targetTexture;

                BlitTarget.texture = rt;
            }

            UpdateGraphicsTabContent();
        }

        private void UpdateCommonTabContent()
        {
            UserIdLabel.text = string.Format("USER ID: <b>{0}</b>", GetUID());

            var versionStr = "Unknown";
            // Only Android and iPhone players report Application.version here; every other
            // platform shows "Unknown".
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    versionStr = Application.version;
                    break;
            }


            BuildNumberLabel.text = string.Format("BUILD NUMBER: <b>{0}</b>", versionStr);
        }

        private void UpdateNetworkTabContent()
        {
            ClientIpLabel.text = string.Format("IP ADDRESS: <b>{0}</b>", GetIpAddress());
            HostnameLabel.text = string.Format("HOSTNAME: <b>{0}</b>", "http://game.ext.example/");
        }

        /// <summary>
        /// Takes the last address in the host entry's list; if name lookup throws, the exception is
        /// swallowed and an empty string is returned.
        /// </summary>
        private static string GetIpAddress()
        {
            string strHostName = String.Empty;
            try
            {
                string hostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(hostName);
                strHostName = ipHostEntry.AddressList[ipHostEntry.AddressList.Length - 1].ToString();
            }
            catch (Exception)
            {
            }

            return strHostName;
        }

        /// <summary>
        /// Splits on newlines so each stored line carries its own colour tag; for example "a\nb"
        /// with the default colour adds two entries, each wrapped in a color tag. The default
        /// colour has eight hex digits, the last pair being alpha.
        /// </summary>
        public void AddMessageToLog(string message, string color = "#0086C0CC")
        {
            var lines = message.Split('\n').ToList().ConvertAll(line => string.Format("<color={0}>{1}</color>", color, line));
            _logLines = _logLines.Concat(lines).ToArray();
        }

        private void OnGUI()
        {
            if (!onGuiEnabled)
            {
                return;
            }

            // The log is drawn only when the console is visible, the Log tab is current and Init
            // has finished; otherwise, in debug mode, the compact status overlay is drawn.
            if (_consoleIsActive && _currentTab.Type == TabType.Log && _initialized)
            {
                ProcessLogScroll();

                // Sizes the font so 40 lines fit in the log area with some spacing: for a 1080 px
                // screen, 972 / 44 gives a font size of 22.
                _logGuiStyle.fontSize = (int)LogContentHeight / (int)(_screenHeightInLines * 1.1f);
                var text = string.Empty;
                for (var i = 0; i < _screenHeightInLines; ++i)
                {
                    var lineIndex = Mathf.Clamp(_logScrollOffset + _offsetDiff + i, 0, _logLines.Length);
                    if (lineIndex >= _logLines.Length)
                    {
                        break;
                    }

                    text += _logLines[lineIndex] + "\n";
                }

                GUI.Label(new Rect(20, Screen.height - LogContentHeight, Screen.width - 40, LogContentHeight), text, _logGuiStyle);
            }
            else if (_authServer != null && _authServer.DebugMode)
            {
                // The overlay shows the state delay, the drag velocity (always 0 here), FPS with
                // frame time in ms, the short server name, the app version, the user ID and the
                // connection type; the placeholders are numbered out of order.
                var debugMsgText = string.Format("STATE DELAY:{7}\nSV:{2}\nFPS: {0:F2} ({1:F2} ms)\n{3} {4} UID: {5} {6}", _fps, 1000 / _fps, GetDragVelocity(), _serverName, Application.version, GetUID(), _authServer != null ? _authServer.ConnectionType : string.Empty, StateManager.Delay);
                int lg_width = 300;
                int lg_height = 70;
                int lg_margin = 5;

                // Anchors a 300 by 70 px box to the bottom-left corner, 5 px from the left edge.
                int lg_top = Screen.height - lg_height;
                var rect = new Rect(y: lg_top, x: lg_margin, width: lg_width, height: lg_height);

                GUI.Label(rect, debugMsgText);
            }
        }

        private void UpdateGraphicsTabContent()
        {
            CurrentFpsLabel.text = string.Format("CURRENT FPS: {0:F2} ({1:F2} ms)", _fps, 1000 / _fps);
            MinFpsLabel.text = string.Format("MIN FPS: {0:F2}", _minFpsValue);
            MaxFpsLabel.text = string.Format("MAX FPS: {0:F2}", _maxFpsValue);

            Vector2 resolution = QualitySettingsController.GetResolution(true);
            ScreenSizeLabel.text = "SCREEN SIZE: {0}x{1}".F(resolution.x, resolution.y);

            RamLabel.text = string.Format("RAM: {0}", GetMemoryUsage());

            int benchmarkedFps = PlayerPrefs.GetInt("BENCHMARKED_FPS", 0);
            int qualityLevel = QualitySettings.GetQualityLevel();
            QualitySettingsLabel.text = "BENCHMARKED FPS = {0}, QUALITY LEVEL = {1}".F(benchmarkedFps, qualityLevel);

            BlitDebugInformation loggedBlitInfo = GetLoggedBlitInfoWithIndex(_displayedBlitResultIndex);
            BlitTargetName.text =
                string.Format("{0}/{1} = {2}", _displayedBlitResultIndex + 1, GraphicsDebugger.LastLoggedBlits.Count, loggedBlitInfo);
            // The preview texture is reloaded only when the number of logged blits changes, so it
            // refreshes after a new capture without being reassigned every frame.
            if (_lastLoggedBlitsCount != GraphicsDebugger.LastLoggedBlits.Count)
            {
                _lastLoggedBlitsCount = GraphicsDebugger.LastLoggedBlits.Count;
                BlitTarget.texture = GetLoggedBlitResultWithIndex(_displayedBlitResultIndex);
            }
        }

        private float GetDragVelocity()
        {
            // Не выводим информацию о среднем значении.
            return 0;
        }

        public static void AddDragVelocity(float value)
        {
            // Не выводим информацию о среднем значении.
        }

        /// <summary>
        /// Returns null for any index outside the list, including -1, so callers can pass an
        /// unchecked index.
        /// </summary>
        private BlitDebugInformation GetLoggedBlitInfoWithIndex(int index)
        {
            var indexIsValid = GraphicsDebugger.LastLoggedBlits.Count > index && index >= 0;
            if (indexIsValid)
            {
                return GraphicsDebugger.LastLoggedBlits[index];
            }

            return null;
        }

        private RenderTexture GetLoggedBlitResultWithIndex(int index)
        {
            return GetLoggedBlitInfoWithIndex(index)?.ResultTexture;
        }

        public void EnableGraphicsDebugLog()
        {
            // Asks the graphics debugger to capture the next frame's blits and makes the preview
            // visible by tinting it white.
            GraphicsDebugger.ShouldLogNextFrame = true;
            BlitTarget.color = Color.white;
        }

        public void OnEnableHQVideo()
        {
             EnableHQVideo = !EnableHQVideo;
            _enableHQVideoLabel.text = EnableHQVideo ? "HQ Video: Enable" : "HQ Video: Disable";
        }

        public void ClearGraphicsDebugLog()
        {
            _displayedBlitResultIndex = 0;
            GraphicsDebugger.Clear();
            BlitTarget.color = Color.black;
        }

        public void ShowNextDebugBlitResult()
        {
            // Moves forward but stops at the last blit; with no blits logged the index becomes -1,
            // which reads back as a null texture and a "0/0" label.
            _displayedBlitResultIndex = Mathf.Min(_displayedBlitResultIndex + 1, GraphicsDebugger.LastLoggedBlits.Count - 1);
            BlitTarget.texture = GetLoggedBlitResultWithIndex(_displayedBlitResultIndex);
        }

        public void ShowPrevDebugBlitResult()
        {
            _displayedBlitResultIndex = Mathf.Max(_displayedBlitResultIndex - 1, 0);
            BlitTarget.texture = GetLoggedBlitResultWithIndex(_displayedBlitResultIndex);
        }

        /// <summary>
        /// Lists every camera found in the scene, one line each, as (enabled)"name",(clear
        /// flags),T:target. OrderBy on a bool puts disabled cameras before enabled ones. A camera
        /// with no target texture shows POSTEFFECT if it has a CameraWithEffects component,
        /// otherwise " NULL ".
        /// </summary>
        public void CollectCamerasInfos()
        {
            Camera[] cameras = FindObjectsOfType<Camera>();
            cameras = cameras.OrderBy(c => c.enabled).ToArray();
            var cameraInfoFormat = @"({1})""{0}"",({2}),T:{3}";

            StringBuilder builder = new StringBuilder();
            foreach (Camera c in cameras)
            {
                CameraWithEffects postEffectCamera = c.GetComponent<CameraWithEffects>();
                bool isPostEffectCamera = postEffectCamera != null;

                string targetTextureName =
                    c.targetTexture != null ? c.targetTexture.name : isPostEffectCamera ? "POSTEFFECT" : " NULL ";
                string info = cameraInfoFormat.F(c.name, c.enabled, c.clearFlags, targetTextureName);
                builder.AppendLine(info);
            }

            CamerasInfo.text = builder.ToString();
        }

        private string GetMemoryUsage()
        {
            return string.Format("none");
        }

        /// <summary>
        /// Counts frames and accumulated delta time; once more than 0.25 s has passed it computes
        /// FPS, then subtracts 0.25 s instead of resetting so the leftover time carries over. For
        /// example 16 frames in 0.26 s gives about 61.5 FPS and leaves 0.01 s. Min and max are kept
        /// since the console started.
        /// </summary>
        private void UpdateFpsCounter()
        {
            _frameCount++;
            _dt += GameTime.DeltaTime;
            if (_dt <= 1.0f / _updateRate)
            {
                return;
            }

            _fps = _frameCount / _dt;
            _frameCount = 0;
            _dt -= 1.0f / _updateRate;
            _minFpsValue = _fps < _minFpsValue ? _fps : _minFpsValue;
            _maxFpsValue = _fps > _maxFpsValue ? _fps : _maxFpsValue;
        }

        /// <summary>
        /// Returns the money types sorted by code, keeping those flagged ShowInList, those whose
        /// code is in the fixed special list, and those that are blueprint codes.
        /// </summary>
        private static IEnumerable<MoneyType> GetEditableMoneyTypes()
        {
            var moneyTypes = Storage.GetStorage().MoneyTypes.Values.ToList();

            moneyTypes.Sort((MoneyType x, MoneyType y) =>
            {
                return x.Code.CompareTo(y.Code);
            });

            var specialMoneyTypes = new int[]
            {
                (int) Money.Types.Money,
                (int) Money.Types.Crystal,
                (int) Money.Types.Knowledge,
                (int) Money.Types.PvpHonor,
                (int) Money.Types.Sulfur,
                (int) Money.Types.Magnet,
                (int) Money.Types.TitaniumOre,
                (int) Money.Types.WoodpileCharcoal,
                (int) Money.Types.ElectrolyzedPowder,
            };


            var blueprintMoneyCodes = Enum.GetValues(typeof (AdminInfo.BlueprintMoneyCodes)) as int[];

            var result = moneyTypes.FindAll(type => type.ShowInList ||
                                              specialMoneyTypes.Contains(type.Code) ||
                                              Array.Exists(blueprintMoneyCodes, mc => mc == type.Code));

            return result;
        }

        /// <summary>
        /// Called once from Init; each of these methods creates objects or adds button listeners,
        /// so calling them again would add a second copy.
        /// </summary>
        private void UpdateDynamicTabsContent()
        {
            UpdateMoneyEditorView();
            UpdateExperienceInputView();
            UpdateMissionsView();
        }

        /// <summary>
        /// Fills the stat inputs from the current user info and hooks each field's button. The
        /// rating button calls the same UpdateExperience as the experience button, and population
        /// and reputation share UpdateCitadel, so each of these saves both values of its pair.
        /// </summary>
        private void UpdateExperienceInputView()
        {
            // ReSharper disable PossibleNullReferenceException
            ExperienceInputField.text = _userInfo.Exp.CurrentValue.ToString();
            GameObject exp = ExperienceInputField.transform.parent.gameObject;
            exp.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateExperience);

            ScienceExperienceInputField.text = _userInfo.ScientificExp.CurrentValue.ToString();
            GameObject sciExp = ScienceExperienceInputField.transform.parent.gameObject;
            sciExp.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateScienceExperience);

            RatingInputField.text = _userInfo.Rating.CurrentValue.ToString();
            GameObject ratingField = RatingInputField.transform.parent.gameObject;
            ratingField.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateExperience);

            PopulationInputField.text = _userInfo.CitadelPopulation.CurrentValue.ToString();
            GameObject populationField = PopulationInputField.transform.parent.gameObject;
            populationField.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateCitadel);

            ReputationInputField.text = _userInfo.CitadelReputation.CurrentValue.ToString();
            GameObject reputationField = ReputationInputField.transform.parent.gameObject;
            reputationField.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateCitadel);

            MasteryInputField.text = _userInfo.GetBaseSkill("MASTERY").ToString();
            GameObject masteryField = MasteryInputField.transform.parent.gameObject;
            masteryField.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateMastery);
            LeadershipInputField.text = _userInfo.GetBaseSkill("LEADERSHIP").ToString();
            GameObject leadershipField = LeadershipInputField.transform.parent.gameObject;
            leadershipField.GetComponent<UpdatableConsoleField>().Button.onClick.AddListener(UpdateLeadership);
            
            // The sensitivity field is optional; when present it shows the stored value, or 1 if
            // none is stored.
            if(_sensitivityField != null)
            {
                float sensitivity = PlayerPrefs.GetFloat(SENSITIVITY_KEY, 1f);
                _sensitivityField.SetValue(sensitivity.ToString());
                _sensitivityField.Button.onClick.AddListener(UpdateSensitivity);
            }
        }

        /// <summary>
        /// Parsed values are clamped to 0.1–10 before saving, so entering 25 stores 10. Text that
        /// does not parse as a float resets the field to the stored value.
        /// </summary>
        private void UpdateSensitivity()
        {
            string value = _sensitivityField.GetValue();
            float sensitivity;
            if (float.TryParse(value, out sensitivity))
            {
                Debug.Log(Mathf.Clamp(sensitivity, 0.1f, 10f));
                PlayerPrefs.SetFloat(SENSITIVITY_KEY, Mathf.Clamp(sensitivity, 0.1f, 10f));
                PlayerPrefs.Save();
            }
            else
            {
                float storedSensitivity = PlayerPrefs.GetFloat(SENSITIVITY_KEY, 1f);
                _sensitivityField.SetValue(storedSensitivity.ToString());
            }
        }

        /// <summary>
        /// Both inputs must hold integers: int.Parse throws on anything else and then no update is
        /// sent. Population and reputation are always sent together as two skills.
        /// </summary>
        private void UpdateCitadel()
        {
            int pop = int.Parse(PopulationInputField.text);
            int rep = int.Parse(ReputationInputField.text);

            List<SkillInfo> skills = new List<SkillInfo> { new SkillInfo("CITADEL_POPULATION", pop), new SkillInfo("CITADEL_REPUTATION", rep) };
            _authServer.UpdateSkills(skills, null);
        }

        /// <summary>
        /// Creates one editor field per editable money type, keyed by code in
        /// _updatableMoneyFields. Fields start at "0"; OnMoneyCountChange writes the real counts
        /// once the money list reports them.
        /// </summary>
        private void UpdateMoneyEditorView()
        {
            _updatableMoneyFields = new Dictionary<int, UpdatableConsoleField>();
            foreach (MoneyType data in GetEditableMoneyTypes())
            {
                string code = data.Code.ToString();
                UpdatableConsoleField field = Instantiate(ItemPrefab, ItemsRoot, false);

                MoneyType stData = Storage.GetStorage().MoneyTypes.FirstOrDefaultValue(x => x.Code == int.Parse(code));
                _updatableMoneyFields[data.Code] = field;
                field.SetLabel(string.Empty);
                _icons.Add(new ItemIcon() { Code = code, Icon = StorageAtlasExt.LoadSmallIconSprite(stData) });
                ItemIcon icon = _icons.Find(x => x.Code == code);
                if (icon != null && icon.Icon != null)
                {
                    field.SetSprite(icon.Icon);
                }
                // The lambda captures this iteration's data, so each button sends its own code to
                // UpdateMoney.
                field.Button.onClick.AddListener(() => UpdateMoney(data.Code));
                field.SetValue("0");
            }
        }

        private void UpdateWeaponView()
        {
        }

        /// <summary>
        /// Rebuilds the consumables editor: existing rows are destroyed first, and with no player
        /// unit the list stays empty, as after a battle ends.
        /// </summary>
        private void UpdateConsumablesView(Unit playerUnit)
        {
            foreach (Transform go in _consumablesEditorLayout)
            {
                Destroy(go.gameObject);
            }

            if (playerUnit == null)
            {
                return;
            }

            // Rows are built in the callback that receives the Player; if nothing answers
            // "Debug.GetPlayer", the list stays empty.
            CommandsStreams.Debug.OnNext<Unit, Action<Player>>("Debug.GetPlayer", playerUnit, (Player player) =>
            {
                foreach (var item in Storage.GetStorage().Items)
                {
                    // Only battle items whose Type is an ItemBattle get a row, showing the
                    // player's current count or 0 when the player has none.
                    if (item.Value.ItemTypeType != Item.ItemTypeE.Battle)
                    {
                        continue;
                    }

                    // ReSharper disable once UseObjectOrCollectionInitializer
                    var itemBattle = item.Value.Type as Item.ItemBattle;
                    if (itemBattle == null)
                    {
                        continue;
                    }

                    BaseConsumable playerConsumable = player.FindAllConsumables().Find(consumable => consumable.Id == item.Value.Id);
                    var count = playerConsumable != null ? playerConsumable.Count : 0;

                    // ReSharper disable PossibleUnintendedReferenceComparison

                    UpdatableConsoleField field = Instantiate(ItemPrefab, _consumablesEditorLayout, false);
                    field.SetLabel(item.Value.Title);
                    field.SetValue(count.ToString());
                    field.Button.onClick.AddListener(() =>
                    {
                        // Sends the field's value as the new absolute count, not a difference, for
                        // whichever unit is the player's when the button is pressed; a non-integer
                        // value makes int.Parse throw.
                        int absoluteValue = int.Parse(field.GetValue());
                        CommandsStreams.Debug.OnNext("Debug.SetUnitConsumable", item.Value, absoluteValue, Unit.GetPlayerUnit());
                    });
                }
            });
        }

        /// <summary>
        /// Fills the Mission tab with story missions, mine fights, PvP sizes that have terrors
        /// assigned by rank, and all terrors sorted by title and then complexity. Each item is
        /// given the handler that opens that kind of fight.
        /// </summary>
        private void UpdateMissionsView()
        {
            Storage storage = Storage.GetStorage();

            foreach (KeyValuePair<int, Mission> mission in storage.Missions)
            {
                ConsoleMissionItem uiMission = Instantiate(_missionListItemPrefab, _missionsListLayout, false);
                uiMission.Init(mission.Value, OpenMission);
            }

            foreach (var mineFights in storage.MineFights)
            {
                ConsoleMissionItem robbery = Instantiate(_missionListItemPrefab, _missionsListLayout, false);
                robbery.Init(mineFights.Value, OpenMine);
            }

            _terrorsContainer.Clear();

            List<PvpSizes> pvpSizes = storage.PvpSizes.Values.ToList().FindAll(item => item.TerrorsByRanks.Count > 0);
            _terrorsContainer.FillWithItems(pvpSizes, (pvpType, go) =>
            {
                // Expects at least two Text children in each PvP item: the first gets the title,
                // the second the id.
                Text[] texts = go.GetComponentsInChildren<Text>();
                texts[0].text = pvpType.Title;
                texts[1].text = pvpType.Id.ToString();
                go.GetComponent<Image>().color = new Color(0.630f, 0.4f, 0.26f);
                go.GetComponent<Button>().onClick.AddListener(() => { StartPvp(pvpType); });
            });

            List<Terror> terrors = storage.Terrors.Values.ToList()
                .OrderBy(item => item.GetTitle())
                .ThenBy(item => item.Type.Complexity)
                .ToList();
            foreach (Terror data in terrors)
            {
                ConsoleMissionItem item = Instantiate(_missionListItemPrefab, _terrorsContainer.Container.transform, false);
                item.Init(data, OpenTerrorFight);
            }
        }

        /// <summary>
        /// Before opening, replaces the terror's rewards with a single entry built from the first
        /// reward pair (type and amount) and stores the chosen fight index in the user info.
        /// </summary>
        private void OpenTerrorFight(Terror terror, int fightIndex)
        {
            terror.Rewards = new BonusLogInfo();
            KeyValuePair<MoneyType, int> reward = terror.Type.Rewards.First();
            var logItem = new BonusMoneyInfo(reward.Key, reward.Value, reward.Value);
            terror.Rewards.Items.Add(logItem);

            UserInfo.GetUserInfo().CurrentTerrorFightIndex = fightIndex;
            OpenFightPrepare(terror);
        }

        /// <summary>
        /// Calls to this method are compiled only when one of the two listed conditional symbols is
        /// defined; in other builds they are dropped.
        /// </summary>
        [System.Diagnostics.Conditional("EVO2_CONFIG_TEST")]
        [System.Diagnostics.Conditional("EVO2_CONFIG_DEV")]
        private void UpdateFxScenes()
        {
            _fxScenesContainer.Clear();
            var fxPaths = new List<string>();
            // Picks build scenes whose path contains the FX folder shown, using each path's last
            // segment as the button label.
            for (var i = 0; i < SceneManager.sceneCountInBuildSettings; ++i)
            {
                var path = UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(i);
                if (path.Contains("Tools/Scenes/FX/Additional"))
                {
                    fxPaths.Add(path);
                }
            }

            _fxScenesContainer.FillWithItems(fxPaths, (path, element) =>
            {
                var scenename = path.Split('/').Last();
                var texts = element.GetComponentsInChildren<Text>();
                texts[0].text = scenename;
                texts[1].text = string.Empty;
                element.GetComponent<Button>().onClick.RemoveAllListeners();
                element.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Loads FX_Main as a single scene first, then the chosen FX scene additively
                    // on top of it.
                    SceneManager.LoadScene("FX_Main");
                    SceneManager.LoadScene(path, LoadSceneMode.Additive);
                    HideConsoleView();
                });
            });
        }
        /// <summary>
        /// fightNumber counts from 1, so fight 1 becomes CurrentFightIndex 0. MineId is set to -1
        /// before the fight is opened.
        /// </summary>
        private void OpenMine(int id, int fightNumber)
        {
            MineFights data = Storage.GetStorage().MineFights[id];
            data.CurrentFightIndex = fightNumber - 1;
            data.MineId = -1;
            OpenFightPrepare(data);
        }

        private void LoadFight(ServerData.Fight fight)
        {
            CommandsStreams.Main.OnNext("AssetsLoader.loadFight", fight);
        }

        /// <summary>
        /// Marks the fights before the chosen one as finished, then raises level and helicopter
        /// distance to the mission's minimum if the user is below them, so the mission can be
        /// entered.
        /// </summary>
        private void OpenMission(int id, int fightNumber)
        {
            Mission data = Storage.GetStorage().Missions[id];
            SetFinishedFights(data, fightNumber - 1);
            var skills = new List<SkillInfo>();
            if (data.LevelMin > _userInfo.Level.CurrentValue)
            {
                skills.Add(new SkillInfo("LEVEL", data.LevelMin));
            }

            if (data.Point != null && data.Point.Distance > _userInfo.HelicopterDistance.CurrentValue)
            {
                skills.Add(new SkillInfo("HELICOPTER_DISTANCE", data.Point.Distance));
            }

            if (skills.Count > 0)
            {
                _authServer.UpdateSkills(skills, null);
            }

            OpenFightPrepare(data);
        }

        /// <summary>
        /// Asks the assets loader to load the fight first. If a local game is already running it is
        /// exited and the new one started offline at once; otherwise an open mission prepare screen
        /// is closed and a new one is opened with a context holding user info, storage, the game
        /// and a ConsoleFightIndicator.
        /// </summary>
        private void OpenFightPrepare(ILocalGame localGame)
        {

            LoadFight(localGame.GetFight(UserInfo.GetUserInfo()));

            if (GetLocalGame() != null)
            {
                // IsConsoleFight is set only on this in-battle path.
                localGame.IsConsoleFight = true;
                CommandsStreams.Main.OnNext("Connector.exit");
                CommandsStreams.Main.OnNext("Server.debugStartOffline", localGame);
            }
            else
            {
                CloseMissionPrepareWindow();
                object context = new object[]
                {
                    _userInfo,
                    Storage.GetStorage(),
                    localGame,
                    new ConsoleFightIndicator()
                }.WrapToContext();

                CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", true);
                UIManager.OpenScreen(ScreenType.MissionPrepare, context, true);
            }

            HideConsoleView();
        }

        private void StartPvp(PvpSizes pvpSize)
        {
            HideConsoleView();
            int rating = UserInfo.GetUserInfo().Rating.CurrentValue;
            // The PvP fight is chosen from the player's current rating.
            PvpFight fight = pvpSize.GetPvpFight(rating);
            UI.Screens.FightPrepare.MissionStarter.StartThroughSplashScreen(fight);
        }

        /// <summary>
        /// Sends "UIManager.back" only when the reported active screen is MissionPrepare, so a new
        /// mission prepare screen does not open on top of an old one.
        /// </summary>
        private static void CloseMissionPrepareWindow()
        {
            CommandsStreams.Main.OnNext<Action<ScreenType>>("UIManager.getActiveScreen",
                screenType =>
                {
                    if (screenType == ScreenType.MissionPrepare)
                    {
                        CommandsStreams.Main.OnNext("UIManager.back");
                    }
                });
        }

        /// <summary>
        /// The server receives every editable money type at once: the edited code gets the field's
        /// value and the rest keep their current counts, 0 when the user has none. The popup then
        /// shows the new amount truncated to an int, so 12.7 shows as 12.
        /// </summary>
        private void UpdateMoney(int code)
        {
            Debug.Log("Update user money");
            Dictionary<int, float> dict = new Dictionary<int, float>();
            foreach (MoneyType data in GetEditableMoneyTypes())
            {
                if (data.Code == code)
                {
                    UpdatableConsoleField field = _updatableMoneyFields[data.Code];
                    dict[data.Code] = float.Parse(field.GetValue());
                }
                else
                {
                    // ReSharper disable once PossibleNullReferenceException
                    ServerSide.UserInfo.MoneyCount money = _userInfo.Money.Find(item => item.Code == data.Code.ToString());
                    float value = money != null ? money.Count.CurrentValue : 0;
                    dict[data.Code] = value;
                }
            }

            _authServer.UpdateUserMoney(dict);

            HideConsoleView();
            var moneyStruct = new Money.MoneyStruct(Storage.GetStorage(), code, (int)dict[code]);
            UIManager.OpenScreen(ScreenType.GetResourcePopup, new object[] { moneyStruct }.WrapToContext(), false);
        }

        /// <summary>
        /// Updates the local reactive values before the server call, so the UI shows the new
        /// experience and rating at once.
        /// </summary>
        public void UpdateExperience()
        {
            int exp = int.Parse(ExperienceInputField.text);
            int rating = int.Parse(RatingInputField.text);

            _userInfo.Exp.OnNext(exp);
            _userInfo.Rating.OnNext(rating);

            _authServer.UpdateExperience(exp, rating);
        }

        public void UpdateScienceExperience()
        {
            int experience = int.Parse(ScienceExperienceInputField.text);
            _authServer.UpdateSkill("SCIENCE", experience, _userInfo.SaveScienceBeforeFight);
        }

        /// <summary>
        /// Same as the public UpdateExperience but with the values passed in; used by
        /// SkipTutorialAndUpdateButtons.
        /// </summary>
        private void UpdateExperience(int experience, int rating)
        {
            _userInfo.Exp.OnNext(experience);
            _userInfo.Rating.OnNext(rating);

            _authServer.UpdateExperience(experience, rating);
        }

        private void UpdateMastery()
        {
            int value = MasteryInputField.text.ToInt();
            _authServer.UpdateSkill("MASTERY", value, null);
        }

        private void UpdateLeadership()
        {
            int value = LeadershipInputField.text.ToInt();
            _authServer.UpdateSkill("LEADERSHIP", value, null);
        }

        /// <summary>
        /// Maps every mission id in storage to 0 and sends the whole map in one update.
        /// </summary>
        public void UnlockAllMissions()
        {
            Dictionary<int, int> data = new Dictionary<int, int>();
            foreach (var mission in Storage.GetStorage().Missions)
            {
                data.Add(mission.Value.Id, 0);
            }

            AuthServer.Get().UpdateUserMissions(data);
        }

        /// <summary>
        /// Completes only the oldest active task, and does nothing when there is none.
        /// </summary>
        public void CompleteActiveTask()
        {
            Debug.Log("Complete active task");

            UserInfo userInfo = UserInfo.GetUserInfo();

            if (userInfo.Tasks.OldestActiveTask.CurrentValue != null)
            {
                var tasks = new UserTask[] { userInfo.Tasks.OldestActiveTask.CurrentValue.StorageTask };
                AuthServer.Get().CompleteUserTasks(tasks);
            }
        }

        /// <summary>
        /// Starts from the user's item counts, adds each owned weapon, armour and companion as 1,
        /// then sets every player weapon and every armour in storage to 1 and adds 10 to each
        /// player battle item. A battle item held 3 times ends at 13. The PlayerPrefs flag is set
        /// after sending the request.
        /// </summary>
        public void GetAllEquipment()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            Dictionary<int, int> values =
                userInfo.Items.ToDictionary(userItem => userItem.Id,
                    userItem => userItem.Count.CurrentValue);

            foreach (UserInfoComponents.WeaponInfo weaponInfo in userInfo.AllWeapons)
            {
                values.Add(weaponInfo.Id, 1);
            }

            foreach (UserInfoComponents.ArmorInfo armorInfo in userInfo.Armors)
            {
                values.Add(armorInfo.Id, 1);
            }

            foreach (UserInfoComponents.CompanionInfo companionInfo in userInfo.Companions)
            {
                values.Add(companionInfo.Id, 1);
            }

            foreach (var pair in Storage.GetStorage().Items)
            {
                switch (pair.Value.ItemTypeType)
                {
                    case Item.ItemTypeE.Weapon:
                        if (pair.Value.TypeAsWeapon().Owner == Item.ItemWeapon.OwnerTypeE.playerWeapon)
                        {
                            values[pair.Key] = 1;
                        }

                        break;
                    case Item.ItemTypeE.Armor:
                        values[pair.Key] = 1;
                        break;
                    case Item.ItemTypeE.Battle:
                        if (pair.Value.TypeAsBattle().Owner == Item.ItemBattle.OwnerTypeE.playerWeapon)
                        {
                            var count = values.GetValueAlways(pair.Key, 0);
                            values[pair.Key] = count + 10;
                        }

                        break;
                }
            }

            AuthServer.Get().UpdateUserItems(values);

            PlayerPrefs.SetInt("NewItemsScreenController.IgnoreNewItemWindow", 1);
        }

        public void OnFillPsiCapsuleClick()
        {
            _userInfo.AddUiFeature(UserInfo.UiFeature.FillPsiCapsule);
        }

        public void RefreshGlobe()
        {
            GameCommandBase command = new GenerateOperateInfoPointsCommand(true)
            {
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        public void GiveAllOffers()
        {
            GameCommandBase command = new GiveAllOffers()
            {
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        /// <summary>
        /// Adds 1000 to every common and blueprint money code, for example 250 becomes 1250; does
        /// nothing without user info.
        /// </summary>
        public void AddResources()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            if (userInfo == null)
            {
                return;
            }

            var commonMoneyCodes = Enum.GetValues(typeof (AdminInfo.CommonMoneyCodes)) as int[];
            var blueprintMoneyCodes = Enum.GetValues(typeof (AdminInfo.BlueprintMoneyCodes)) as int[];

            var requestDict = new Dictionary<int, float>();
            if (commonMoneyCodes != null)
            {
                foreach (int commonMoneyCode in commonMoneyCodes)
                {
                    requestDict[commonMoneyCode] = 1000 + userInfo.GetMoneyCount(commonMoneyCode.ToString());
                }
            }

            if (blueprintMoneyCodes != null)
            {
                foreach (int blueprintMoneyCode in blueprintMoneyCodes)
                {
                    requestDict[blueprintMoneyCode] = 1000 + userInfo.GetMoneyCount(blueprintMoneyCode.ToString());
                }
            }

            _authServer.UpdateUserMoney(requestDict);
        }

        public void UpgradeBaseDefence()
        {
            GameCommandBase command = new GiveAllBaseUnitsCommand()
            {
                OnSuccess = _ => { },
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        /// <summary>
        /// Returns whatever the "Server.getLocalMission" callback assigns while OnNext runs; if no
        /// handler answers, the default null is returned, which callers treat as no running fight.
        /// </summary>
        private static ILocalGame GetLocalGame()
        {
            var localMission = default(ILocalGame);
            CommandsStreams.Main.OnNext<Action<ILocalGame>>("Server.getLocalMission", x => localMission = x);
            return localMission;
        }

        public void SetPrevQuality()
        {
            CommandsStreams.Main.OnNext("QualitySettingsController.setPrevQuality");
        }

        public void SetNextQuality()
        {
            CommandsStreams.Main.OnNext("QualitySettingsController.setNextQuality");
        }

        /// <summary>
        /// Only acts during a local game; exits the connection and restarts the same game offline.
        /// </summary>
        public void RestartMission()
        {
            ILocalGame localGame = GetLocalGame();
            if (localGame == null)
            {
                return;
            }

            CommandsStreams.Main.OnNext("Connector.exit");
            CommandsStreams.Main.OnNext("Server.debugStartOffline", localGame);
            HideConsoleView();

            Debug.Log("RestartMission");
        }

        public void ExitMission()
        {
            if (GetLocalGame() == null)
            {
                return;
            }

            CommandsStreams.Main.OnNext("Connector.exit");
            HideConsoleView();

            Debug.Log("ExitMission");
        }

        /// <summary>
        /// Sends the kill-enemies cheat and then forces the server-side game to stop; outside a
        /// local game it does nothing.
        /// </summary>
        public void WinFight()
        {
            ILocalGame localGame = GetLocalGame();
            if (localGame == null)
            {
                return;
            }

            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, CheatData.Create(CheatData.CheatCode.KillEnemies));
            CommandsStreams.Server.OnNext("Game.forceStop");
            HideConsoleView();
        }

        [UsedImplicitly]
        public void OnKillCompanion()
        {
            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, CheatData.Create(CheatData.CheatCode.KillCompanion));
        }

        public void IncreaseTimeScale()
        {
            // Each press changes the time scale by 0.05, so 1 becomes 1.05; there is no upper or
            // lower limit here.
            Time.timeScale += 0.05f;
        }

        public void DecreaseTimeScale()
        {
            Time.timeScale -= 0.05f;
        }

        public void EndlessAmmoButton()
        {
            EndlessAmmoModeEnabled.OnNext(!EndlessAmmoModeEnabled.CurrentValue);
        }

        public void SaveTutorialProgressButton()
        {
            DisableTutorialSaving = !DisableTutorialSaving;

            PlayerPrefs.SetInt("DisableTutorialSaving", DisableTutorialSaving ? 1 : 0);
            PlayerPrefs.Save();

            UpdateSaveTutorialLabel();
        }

        public void KillAllBots()
        {
            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, CheatData.Create(CheatData.CheatCode.KillEnemies));
        }

        public void AddPsiPower()
        {
            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, CheatData.Create(CheatData.CheatCode.AddPsiPower));
        }

        private void UpdateSaveTutorialLabel()
        {
            var value = "Save Tutorials: " + (DisableTutorialSaving ? "Disabled" : "Enabled");

            SaveTutorialProgressLabel.text = value;
            Debug.Log(value);
        }

        public void EnableReconnectOnApplicationFocus()
        {
            ReconnectOnApplicationFocus = !ReconnectOnApplicationFocus;

            var value = "Reconnect on AppFocus: " + (ReconnectOnApplicationFocus ? "Enabled" : "Disabled");

            ReconnectOnApplicationFocusLabel.text = value;

            CommandsStreams.Main.OnNext("AuthServerBehaviour.applicationFocus", ReconnectOnApplicationFocus);

            Debug.Log(value);
        }

        public static bool ReconnectOnApplicationFocus = true;

        /// <summary>
        /// The order matters: the HQ lock is released and the skip flag saved before the interface
        /// lockers refresh, the story is broken off, any running local fight is won, experience is
        /// raised to the PvP unlock level while the rating is kept, and the first tasks are
        /// completed in a coroutine.
        /// </summary>
        public void SkipTutorialAndUpdateButtons()
        {
            var userInfo = UserInfo.GetUserInfo();
            userInfo.InteraceLockerState.SetLockState(InterfaceLockersState.UnlockableItems.HQButton, true);

            PlayerPrefs.SetInt("IsTutorialSkiped", 1);
            PlayerPrefs.Save();

            var interfaceLockers = Screens.Story.InterfaceLocker.GetAllInterfaceLockers();
            foreach (var l in interfaceLockers)
                l.UpdateView();
            CommandsStreams.Main.OnNext("StoryController.EventBreakStory");
            WinFight();

            var storage = Storage.GetStorage();
            var level = storage.PvpSettings.PvpUnlockLevel;
            var exp   = storage.Levels.FindValue(l => l.Level == level).Exp;
            UpdateExperience(exp, userInfo.Rating.CurrentValue);
            StartCoroutine(CompleteFirstTask());
        }

        /// <summary>
        /// Waits until storage exists, then completes the quest and terror settings tasks, resets
        /// the terror cooldown and sends the command that adds the skip-tutorial bonus.
        /// </summary>
        private IEnumerator CompleteFirstTask()
        {
            while (Storage.GetStorage() == null)
                yield return null;

            var storage = Storage.GetStorage();
            var completeTasks = new HashSet<UserTask>();
            completeTasks.Add(storage.QuestsSettings.Task);
            completeTasks.Add(storage.TerrorsSettings.Task);
            AuthServer.Get().CompleteUserTasks(completeTasks);
            AuthServer.Get().ResetTerrorsCooldown();
            var setUserBonusCommand = new Assets.Scripts.ServerSide.Commands.AddBonusCommand(storage.Settings.SkipTutorialBonus.Id);
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", setUserBonusCommand);
        }

        public void OpenAllTechnologies()
        {
            AuthServer.Get().CompleteAllTechnologies();
        }

        public void ShowEnemiesScreen()
        {
            var storage = Storage.GetStorage();
            var bots = storage.Bots.Values.ToList();
            // Bots without a Unit are removed before the list goes to the enemies screen.
            bots.RemoveAll(bot => bot.Unit == null);
            UIManager.OpenScreen(ScreenType.EnemiesInformation, bots, false);
        }

        public void ShowBlurScreen()
        {
            HideConsoleView();
            UIManager.OpenScreen(ScreenType.BlurScreen, new object(), false);
        }

        [UsedImplicitly]
        public void OneShotMode()
        {
            OneShotModeEnabled.OnNext(!OneShotModeEnabled.CurrentValue);
        }

        /// <summary>
        /// Called with each new value of OneShotModeEnabled; it tells the server through a cheat
        /// message and updates the button label. The three other mode handlers below work the same
        /// way.
        /// </summary>
        void OnOneShotModeChanged(bool isEnabled)
        {
            var cheatData = CheatData.Create(isEnabled ? CheatData.CheatCode.EnableOneShotMode : CheatData.CheatCode.DisableOneShotMode);

            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, cheatData);

            var value = "One Shot: " + (isEnabled ? "Enabled" : "Disabled");
            OneShotButtonLabel.text = value;
            Debug.Log(value);
        }

        [UsedImplicitly]
        public void BlankShotMode()
        {
            BlankShotModeEnabled.OnNext(!BlankShotModeEnabled.CurrentValue);
        }

        void OnBlankShotModeChanged(bool isEnabled)
        {
            var cheatData = CheatData.Create(isEnabled ? CheatData.CheatCode.EnableBlankShotMode : CheatData.CheatCode.DisableBlankShotMode);

            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, cheatData);

            var value = "Blank Shot: " + (isEnabled ? "Enabled" : "Disabled");
            BlankShotButtonLabel.text = value;
            Debug.Log(value);
        }

        [UsedImplicitly]
        public void ImmortalMode()
        {
            ImmortalModeEnabled.OnNext(!ImmortalModeEnabled.CurrentValue);
        }

        void OnEndlessAmmoModeChanged(bool isEnabled)
        {
            var cheatData = CheatData.Create(isEnabled ? CheatData.CheatCode.EnableEndlessAmmoMode : CheatData.CheatCode.DisableEndlessAmmoMode);

            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, cheatData);

            var value = "Endless Ammo Mode: " + (isEnabled ? "Enabled" : "Disabled");
            EndlessAmmoButtonLabel.text = value;
            Debug.Log(value);
        }

        void OnImmortalModeChanged(bool isEnabled)
        {
            var cheatData = CheatData.Create(isEnabled ? CheatData.CheatCode.EnableImmortalMode : CheatData.CheatCode.DisableImmortalMode);

            CommandsStreams.Main.OnNext("Connector.sendMessage", CheatData.MsgType, cheatData);

            var value = "Immortal Mode: " + (isEnabled ? "Enabled" : "Disabled");
            ImmortalButtonLabel.text = value;
            Debug.Log(value);
        }

        public void OnChangeAssetsLoadingMode()
        {
            // Adds one and wraps modulo 2, so the mode alternates between Local and AssetBundles.
            LoadingMode = (AssetsLoadingMode) (((int) LoadingMode + 1) % 2);

            var value = "Assets loading mode: " + LoadingMode;

            _assetsLoadingModeLabel.text = value;
            Debug.Log(value);
        }

        public void ConnectToTestServer()
        {
            CommandsStreams.Main.OnNext("serverTestTools.ConnectToTestServer");

            HideConsoleView();
        }

        /// <summary>
        /// Does nothing when the scene has no ShadowSource; otherwise it stores that object's
        /// camera and flips the shadow-map preview, which UpdateDynamicContent then draws each
        /// frame.
        /// </summary>
        public void SwitchDrawShadowMapState()
        {
            var shadowSource = FindObjectOfType<ShadowSource>();

            if (shadowSource != null)
            {
                _shadowCamera = shadowSource.GetComponent<Camera>();

                _shouldDrawShadowMap = !_shouldDrawShadowMap;

                BlitTarget.color = _shouldDrawShadowMap ? Color.white : Color.black;
            }
        }

        /// <summary>
        /// Builds the full mission progress map: the chosen mission gets fightNumber only when
        /// above 0, every other mission keeps its current fight index, and the previous mission, if
        /// any, is set to its fight count. For fightNumber 0 the chosen mission is left out of the
        /// map.
        /// </summary>
        private void SetFinishedFights(Mission mission, int fightNumber)
        {
            Dictionary<int, int> data = new Dictionary<int, int>();

            if (fightNumber > 0)
            {
                data.Add(mission.Id, fightNumber);
            }

            foreach (UserInfo.MissionProgress userMission in _userInfo.Missions)
            {
                if (userMission.Id == mission.Id)
                {
                    continue;
                }

                data.Add(userMission.Id, userMission.FightIndex.CurrentValue);
            }

            if (mission.PrevId != null)
            {
                // Uses the indexer rather than Add because the previous mission is usually already
                // in the map from the loop.
                data[mission.PrevId.Id] = mission.PrevId.GetFightsCount();
            }

            AuthServer.Get().UpdateUserMissions(data);
        }

        public static bool NetworkLoggingEnabled = false;

        public void OnNetworkLoggingButtonClick()
        {
            NetworkLoggingEnabled = !NetworkLoggingEnabled;

            var value = "Network Logging: " + (NetworkLoggingEnabled ? "On" : "Off");
            NetworkLoggingButtonLabel.text = value;
            Debug.Log(value);
        }

        public void OnErrorPopupButtonClick()
        {
            SetErrorPopupEnabled(!ErrorPopupEnabled);
        }

        /// <summary>
        /// Wipes all PlayerPrefs, including the debug flags above, saves, and then quits the app.
        /// </summary>
        public void ClearPrefs()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            Application.Quit();
        }

        /// <summary>
        /// Flips the OnGUI overlay and broadcasts the new state through GuiDebugInfoEnabled.
        /// </summary>
        public void DisableDebug()
        {
            onGuiEnabled = !onGuiEnabled;

            GuiDebugInfoEnabled.OnNext(onGuiEnabled);

            var value = "Debug enabled: " + (onGuiEnabled ? "On" : "Off");
            OnGuiEnabledLabel.text = value;
            Debug.Log(value);
        }
        

        /// <summary>
        /// Asks for confirmation first; OK calls OnBeforeFlush and then FlushAuth, and cancel does
        /// nothing.
        /// </summary>
        public void OnStartNewGameClick()
        {
            if (_authServer != null)
            {
                ShowErrorPopup
                    ("Are you sure?",
                    delegate
                    {
                        _authServer.OnBeforeFlush();
                        _authServer.FlushAuth();
                    },
                    () => { });
            }
        }

        /// <summary>
        /// Resets local mail, adds two mine letters for the money code shown and the point of an
        /// undestroyed mine with that code, then throws so the exception path can be exercised.
        /// </summary>
        public void OnTestCrashClick()
        {
            LocalMailStorage.Flush();
            int code = 6;
            int point = UserInfo.GetUserInfo().Mines.UserPointByGlobePointId.
                FindKey(x => x.IsMineDestroyed == false && x.MoneyCode == code);
            LocalMailStorage.AddLetter(LocalMailStorage.CreateMineLetter(24, UserInfoComponents.Letter.TypeE.MineExhaused, code, 0, 0, 0));
            LocalMailStorage.AddLetter(LocalMailStorage.CreateMineLetter(24, UserInfoComponents.Letter.TypeE.MineAlmostExhaused, code, 40, 70, point));

            throw new ApplicationException("This is a test exception.");
        }

        public void OnShowPlayerDamageLabelsToogle()
        {
            ShowPlayerDamageLabels = _showPlayerDamageToogle.isOn;
        }

        public void OnIncreaseDamageLabelsSizeToogle()
        {
            ShouldUpScaleDamageLabels = _increaseDamageLabelsSize.isOn;
        }

        private void SetErrorPopupEnabled(bool enabled)
        {
            ErrorPopupEnabled = enabled;
            ErrorPopupButtonLabel.text = "Show Error Popups: " + (ErrorPopupEnabled ? "On" : "Off");
        }

        private UnityAction OnWeaponButtonClick(Item weaponItem)
        {
            return () => { Debug.Log(weaponItem.Title); };
        }

        /// <summary>
        /// Turns each Unity log message into a timestamped, colour-coded log line. Errors and
        /// exceptions may also open the error popup, and exceptions get their stack trace appended.
        /// </summary>
        private void OnLogEventReceived(string condition, string stackTrace, LogType type)
        {
            var color = "#00ABD3";
            var timePrefix = "[{0}] ".F(DateTime.Now.ToLongTimeString());

            var showError = false;

            switch (type)
            {
                case LogType.Error:
                    color = "#FF0000";
                    showError = true;
                    break;
                case LogType.Assert:
                    color = "#FFA100";
                    break;

                case LogType.Warning:
                    color = "#FFE900";
                    break;

                case LogType.Exception:
                    color = "#FF0000";
                    condition += "\n" + stackTrace;
                    showError = true;

                    break;
            }

            // Adds an alpha byte to the six-digit colour, giving an eight-digit RGBA tag.
            color += "DB";
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            var debug = userInfo != null && userInfo.DebugMode.CurrentValue;
            if (showError)
            {
                if (ErrorPopupEnabled || debug)
                {
                    ShowErrorPopup(condition);
                }
            }

            // Avoids a doubled timestamp when the message already starts with the same time prefix
            // in the same second.
            if (condition.StartsWith(timePrefix))
            {
                AddMessageToLog(condition, color);
            }
            else
            {
                AddMessageToLog(timePrefix + condition, color);
            }
        }

        private void OnWeaponsChanged(ReactiveListCommand command,
            ServerSide.UserInfoComponents.WeaponInfo[] data)
        {
            UpdateWeaponView();
        }

        /// <summary>
        /// Writes each reported count into its editor field, showing at least 500000: a count of
        /// 1200 shows 500000, while 700000 shows as is. It also subscribes to the count so every
        /// later change is logged with a type name; a weapon experience name replaces a common one
        /// when both match.
        /// </summary>
        private void OnMoneyCountChange(ReactiveListCommand command, ServerSide.UserInfo.MoneyCount[] data)
        {
            foreach (ServerSide.UserInfo.MoneyCount money in data)
            {
                var moneyCode = money.Code.StringToInt();
                string value = Mathf.Max(500000, money.Count.CurrentValue).ToString();
                if (_updatableMoneyFields.ContainsKey(moneyCode))
                {
                    _updatableMoneyFields[moneyCode].SetValue(value);
                }

                money.Count.Subscribe((newValue, prevValue) =>
                {
                    var typeName = "unknown";
                    if (AdminInfo.IsCommonMoneyCode(moneyCode))
                    {
                        typeName = Enum.GetName(typeof (AdminInfo.CommonMoneyCodes), moneyCode);
                    }

                    if (AdminInfo.IsWeaponExpMoneyCode(moneyCode))
                    {
                        typeName = Enum.GetName(typeof (AdminInfo.WeaponExpMoneyCodes), moneyCode);
                    }

                    AddMessageToLog(string.Format("Money changing: type: {0} [{1}], value: {2} => {3}", typeName,
                        moneyCode, prevValue, newValue));
                });
            }
        }

        /// <summary>
        /// Per-finger timing used by DetectTripleTouch; an EndTime not yet set keeps DateTime's
        /// default value.
        /// </summary>
        public class TouchState
        {
            public int FingerId;
            public DateTime StartTime;
            public DateTime EndTime;
        }

        private void OnUnitInit(UnitData data)
        {
            UpdateConsumablesView(Unit.GetUnit(data.PlayerId));
        }

        /// <summary>
        /// Logs a hit only when the toggle is on, the bullet really hit a collider and it belongs
        /// to the player's unit; the text names the hit unit, if any, and the collider.
        /// </summary>
        private void OnBulletFinish(Bullet bullet)
        {
            if (!_logBulletHitsToogle.isOn)
            {
                return;
            }

            if (bullet == null || bullet.HitCollider == null || bullet.IsHitted == false)
            {
                return;
            }

            Unit playerUnit = Unit.GetPlayerUnit();

            if (playerUnit == null || bullet.OwnerId != playerUnit.Id)
            {
                return;
            }


            Unit hitUnit = bullet.HitCollider.GetComponentInParent<Unit>();
            var description = "Bullet hit: ";
            if (hitUnit != null)
            {
                description += hitUnit.name + " / ";
            }

            description += bullet.HitCollider.name;

            Debug.Log(description);
        }

        private void OnFlushAuth()
        {
            UpdateCommonTabContent();
            HideConsoleView();
        }

        /// <summary>
        /// Clears the consumables editor and turns off immortal and one-shot modes; blank shot and
        /// endless ammo keep their state.
        /// </summary>
        private void OnExitBattle()
        {
            UpdateConsumablesView(null);
            ImmortalModeEnabled.OnNext(false);
            OneShotModeEnabled.OnNext(false);
        }

        private void UpdateEventLogHeight()
        {
        }

        private void ScrollDownEventLog()
        {
            _offsetDiff = 0;
            _logScrollOffset = _logLines.Length - _screenHeightInLines / 2;
        }

        private void ProcessGestures()
        {
            // The checks are ORed, so the later ones are skipped on a frame where an earlier one
            // succeeds.
            if (DetectLeftSideSwipe() || DetectTripleTouch() || DetectBothMouseButtonsPress())
            {
                Debug.Log("Open debug console");
                ShowConsoleView();
            }
        }

        private bool DetectBothMouseButtonsPress()
        {
            return false;
        }

        /// <summary>
        /// Records where a touch begins if it is within 100 px of the left edge, and on release
        /// stores the x distance and the normalised direction. A swipe counts when it went right,
        /// stayed near horizontal and covered at least two thirds of the screen width, for example
        /// 1280 px on a 1920 px screen.
        /// </summary>
        private bool DetectLeftSideSwipe()
        {
            // Определение свайпа пальцем:
            if (Input.touches.Length > 0)
            {
                var t = Input.GetTouch(0);

                if (t.phase == TouchPhase.Began)
                {
                    if (t.position.x < SwipeTreshhold)
                    {
                        _firstPressPos = new Vector2(t.position.x, t.position.y);
                    }
                }

                // Vector2.zero marks that no swipe is pending, so a touch that started away from
                // the left edge is ignored when it ends.
                if (t.phase == TouchPhase.Ended && _firstPressPos != Vector2.zero)
                {
                    _secondPressPos = new Vector2(t.position.x, t.position.y);
                    _swipeDistanceByAxisX = _secondPressPos.x - _firstPressPos.x;

                    _currentSwipe = new Vector3(_swipeDistanceByAxisX, _secondPressPos.y - _firstPressPos.y);
                    _currentSwipe.Normalize();

                    _firstPressPos = Vector2.zero;
                }
            }

            // Условия свайпа:
            bool swipedFarEnoughByX = _swipeDistanceByAxisX >= (Screen.width) * 2 / 3;

            bool swipedRight = _currentSwipe.x > 0; // Свайп вправо
            bool swipedHorizontaly = _currentSwipe.y > -0.5f && _currentSwipe.y < 0.5f; // Не более 30 градусов

            bool hasSwipe = swipedRight && swipedHorizontaly && swipedFarEnoughByX;

            if (hasSwipe)
            {
                // Clearing the direction makes swipedRight false on later frames, so one swipe
                // opens the console only once.
                _currentSwipe = Vector2.zero;
            }

            return hasSwipe;
        }

        /// <summary>
        /// Tracks up to three fingers by id and reports true when all three started within 100 ms
        /// of each other and their releases are within 100 ms. While all three are still down,
        /// every EndTime is the default value, so the end checks pass and the result depends only
        /// on the start times.
        /// </summary>
        private bool DetectTripleTouch()
        {
            var result = false;

            // для задержки запуска
            if (Input.touches.Length == 0 || Input.touches.Length > 3)
            {
                _touchStates.Clear();
            }
            else
            {
                for (var i = 0; i < Input.touches.Length; i++)
                {
                    var touch = Input.GetTouch(i);
                    var state = _touchStates.FirstOrDefault(s => s.FingerId == touch.fingerId);
                    if (state == null)
                    {
                        state = new TouchState {FingerId = touch.fingerId};
                        _touchStates.Add(state);
                    }

                    if (touch.phase == TouchPhase.Began)
                    {
                        state.StartTime = DateTime.Now;
                    }

                    if (touch.phase == TouchPhase.Ended)
                    {
                        state.EndTime = DateTime.Now;
                    }
                }

                // Works only when exactly three fingers are tracked; the list is cleared when all
                // fingers lift, so each attempt starts fresh.
                if (_touchStates.Count == 3)
                {
                    var maxStartTime = _touchStates.Max((TouchState state) => state.StartTime);
                    var minEnTime = _touchStates.Min((TouchState state) => state.EndTime);
                    if (maxStartTime >= minEnTime)
                    {
                        var diff = minEnTime - maxStartTime;
                        var diffMs = diff.TotalMilliseconds;
                        if (diffMs <= 200) // прикладываем всех троих в пределах 200мс
                        {
                            DateTime minStartTime = _touchStates.Min((TouchState state) => state.StartTime);
                            DateTime maxEndTime = _touchStates.Max((TouchState state) => state.EndTime);

                            var writeTime = maxStartTime - minStartTime;
                            if (writeTime.TotalMilliseconds <= 100)
                            {
                                var releaseTime = maxEndTime - minEnTime;
                                if (releaseTime.TotalMilliseconds <= 100)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Logs a response only when network logging is on and info is not null; infos starting
        /// with "fp" are skipped.
        /// </summary>
        public static void LogResponseData(string serialize, string info)
        {
            if (!NetworkLoggingEnabled || info == null || info.StartsWith("fp"))
            {
                return;
            }

            var timePrefix = DateTime.Now.ToLongTimeString();
            Debug.Log(string.Format("[{0}] Response ({1}): {2}", timePrefix, info, serialize));
        }

        /// <summary>
        /// Same filter as LogResponseData, for outgoing requests.
        /// </summary>
        public static void LogRequestData(string serialize, string info)
        {
            if (!NetworkLoggingEnabled || info == null || info.StartsWith("fp"))
            {
                return;
            }

            var timePrefix = DateTime.Now.ToLongTimeString();
            Debug.Log(string.Format("[{0}] Request ({1}): {2}", timePrefix, info, serialize));
        }

        /// <summary>
        /// Unlike the two methods above, this applies no filter other than the network logging
        /// switch.
        /// </summary>
        public static void LogEsrvCommand(string ec, string commandData)
        {
            if (!NetworkLoggingEnabled)
            {
                return;
            }

            var timePrefix = DateTime.Now.ToLongTimeString();
            Debug.Log("[{0}] HandleEsrvCommand esrv command '{1}' with data {2}".F(timePrefix, ec, commandData));
        }

        private class ItemIcon
        {
            public string Code;
            public Sprite Icon;
        }

        /// <summary>
        /// Командует всем update-гетераторам перезагрузить свои Storage. 
        /// </summary>
        [UsedImplicitly]
        public void OnDownloadStorageButtonClick()
        {
            // The loader is shown before the storage reload is requested; the completion callback
            // hides it through DoOnMainThread so the UI call runs on the main thread.
            LoaderScreenController.ShowLoader(this, false);
            CommandsStreams.Main.OnNext<Action>("StorageLoadStateController.EventUpdateFullStorage", () =>
            {
                Singleton<DoOnMainThread>.Instance.Invoke(() => LoaderScreenController.HideLoader(this));
            });
        }
    }
}
