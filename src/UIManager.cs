/*
 * Keeps a stack of open UI screens and answers requests sent over the CommandsStreams.Main event
 * bus. The static helpers only post events; the handlers subscribed in Awake push and pop entries
 * on _screenStack, instantiate or reuse each screen's element prefabs through _screenCache, hide
 * and reactivate them, and post opened, closed and top-changed events. Queries such as the top
 * screen or the flow state send a callback through the bus and read what the handler wrote back
 * during that call. A flow queue opens queued screens one at a time in a coroutine, tagging each
 * with a Guid and waiting until that entry has entered and then left the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using Newtonsoft.Json;
using ServerSide;
using UI;
using UI.Screens;
using UI.Screens.Common;
using UI.Screens.Quests;
using UI.Screens.Settings;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;
using UnityEngine.SceneManagement;
using Yarx;

public class UIManager : MonoBehaviour
{
    public const string EVENT_OPEN_SCREEN_WITH_CONTEXT = "UIManager.openScreenWithContext";
    public const string EVENT_OPEN_SCREEN = "UIManager.openScreen";
    public const string EVENT_FLOW_SCREENS = "UIManager.flowScreens";
    public const string EVENT_CLOSING_SCREEN = "UIManager.closingScreen";
    public const string EVENT_CLOSE_SCREEN = "UIManager.closeScreen";
    public const string EVENT_BACK = "UIManager.back";
    public const string EVENT_SHOW_WINDOW = "UIManager.showWindos";
    public const string EVENT_SHOW_TOP_PANEL = "UIManager.eventShowTopPanel";
    public const string EVENT_SCREEN_OPENED = "UIManager.screenOpened";
    public const string EVENT_SCREEN_CLOSED = "UIManager.screenClosed";
    public const string EVENT_GET_ACTIVE_SCREEN = "UIManager.getActiveScreen";
    public const string EVENT_GET_OPENED_SCREENS = "UIManager.getOpenedScreens";
    public const string EVENT_RETURN_TO_SCREEN_WITH_TYPE = "UIManager.EventGoToScreenWithType";
    public const string EVENT_TOP_SCREEN_CHANGED = "UIManager.EventTopScreenChanged";
    public const string EVENT_GET_SCREEN_SIZE = "UIManager.EventGetScreenSize";
    public const string EVENT_IS_FLOW_RUNNING = "UIManager.EventIsFlowRunning";
    public const string EVENT_FLOW_SCREENS_FINISHED = "UIManager.EVENT_FLOW_SCREENS_FINISHED";
    public const string EVENT_REMOVE_FROM_FLOW = "UIManager.EventRemoveFromFlow";
    
    /// <summary>
    /// One stack entry. Because it is a struct, changing a field of an entry read from the list
    /// needs the changed copy written back into the list.
    /// </summary>
    public struct Screen
    {
        public ScreenType Type;
        public ScreenData Data;
        public object Context;
        public bool HidePrev;
        /// <summary>
        /// Empty unless the screen was opened by the flow routine; the flow routine watches this
        /// value to know when its screen has opened and closed.
        /// </summary>
        public Guid ScreenGuid;
    }
    
    /// <summary>
    /// After an element is instantiated, the cache stores one of these with ScreenElementPrefab
    /// holding the live instance rather than the asset.
    /// </summary>
    [Serializable]
    public class ScreenElementData
    {
        public GameObject ScreenElementPrefab;

        public ScreenElementData(GameObject screenElementPrefab)
        {
            ScreenElementPrefab = screenElementPrefab;
        }
    }
    
    /// <summary>
    /// Configured per screen type in ScreenSettings; IsModalWindow and HidePrev decide how far
    /// reactivation reaches when a screen is popped.
    /// </summary>
    [Serializable]
    public class ScreenData : ISerializationCallbackReceiver
    {
        [HideInInspector] 
        [UsedImplicitly, SerializeField] 
        private string _screenName;
        public ScreenType ScreenType;
        public bool IsModalWindow;
        public ScreenElementData[] ScreenElements;

        public override string ToString()
        {
            return ScreenType.ToString();
        }

        /// <summary>
        /// Copies the enum's name into the hidden field before each serialization, so the stored
        /// data carries the type's name next to its value.
        /// </summary>
        public void OnBeforeSerialize()
        {
            _screenName = ScreenType.ToString();
        }

        public void OnAfterDeserialize()
        {
        }
    }
    
    public Transform WindowsUnderlay;
    public Transform BottomPanel;
    [SerializeField] 
    private Transform _topPanel;
    [SerializeField] 
    private ScreenSettings _screenSettings;

    /// <summary>
    /// Flow queue of screens still waiting to be opened by FlowScreensRoutine, in the order they
    /// were added.
    /// </summary>
    private readonly Queue<FlowScreenItem> _screens = new Queue<FlowScreenItem>();
    private CompositeDisposable _subscriptions;
    private List<Screen> _screenStack;
    /// <summary>
    /// Keyed by element prefab asset; each screen element is instantiated at most once and then
    /// toggled active and inactive.
    /// </summary>
    private Dictionary<GameObject, ScreenElementData> _screenCache;
    private LoaderScreenController _loaderScreenController;
    /// <summary>
    /// True while FlowScreensRoutine is still taking items; it turns false only once the queue is
    /// found empty.
    /// </summary>
    private bool _isRunning;
    
    public sealed class FlowScreenItem
    {
        public FlowScreenItem(ScreenType type, object context = null, bool shouldHidePrevScreen = false)
        {
            Type = type;
            Context = context;
            ShouldHidePrevScreen = shouldHidePrevScreen;
        }
        
        public ScreenType Type { get; private set; }
        public object Context { get; private set; }
        public bool ShouldHidePrevScreen { get; private set; }
    }
    
    /// <summary>
    /// Carries the flow's Guid inside the context object, so it travels through the same
    /// open-with-context event as a plain context.
    /// </summary>
    private sealed class ContextWrapper
    {
        public ContextWrapper(Guid screenGuid, object context)
        {
            ScreenGuid = screenGuid;
            Context = context;
        }
        
        public Guid ScreenGuid { get; private set; }
        public object Context { get; private set; }
    }
    
    /// <summary>
    /// Creates the stack and cache before anything can use them. Every handler is registered here,
    /// and OnDestroy disposes the registrations through _subscriptions.
    /// </summary>
    public void Awake()
    {
        _screenStack = new List<Screen>();
        _screenCache = new Dictionary<GameObject, ScreenElementData>();
        _loaderScreenController = new LoaderScreenController();
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool>(EVENT_OPEN_SCREEN, GoToNextScreen));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<IEnumerable<FlowScreenItem>, Action>(EVENT_FLOW_SCREENS, FlowScreensInternal));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>(EVENT_CLOSE_SCREEN, OnCloseScreen));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool, object>(EVENT_OPEN_SCREEN_WITH_CONTEXT, GoToNextScreenWithContext));
        _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_BACK, OnEventBack));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SHOW_WINDOW, OnShowWindow));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SHOW_TOP_PANEL, OnShowTopPanel));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<ScreenType>>(EVENT_GET_ACTIVE_SCREEN, OnGetActiveScreen));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<List<ScreenType>>>(EVENT_GET_OPENED_SCREENS, OnGetOpenedScreens));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>(EVENT_RETURN_TO_SCREEN_WITH_TYPE, OnReturnToScreenWithType));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("TransitionView.FadeInterfaces", OnFadeInterface));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Vector2>>(EVENT_GET_SCREEN_SIZE, OnEventGetScreenSize));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_IS_FLOW_RUNNING, IsFlowRunning));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>(EVENT_REMOVE_FROM_FLOW, OnRemoveFromFlow));
    }

    /// <summary>
    /// The reported width always equals the scaler's reference width and the height keeps the
    /// device's aspect ratio. Example: reference width 1080 on a 540x960 display gives a factor of
    /// 2 and a size of (1080, 1920).
    /// </summary>
    private void OnEventGetScreenSize(Action<Vector2> callback)
    {
        var canvasScaler = GetComponent<UnityEngine.UI.CanvasScaler>();

        float scaleFactor = canvasScaler.referenceResolution.x / UnityEngine.Screen.width;
        
        callback(
            new Vector2(UnityEngine.Screen.width * scaleFactor,
            UnityEngine.Screen.height * scaleFactor));
    }

    /// <summary>
    /// Works only while a UIManager is subscribed, because the value comes back through the event
    /// handler.
    /// </summary>
    public static Vector2 GetScreenSize()
    {
        return Utils.GetFromStream<Vector2>(EVENT_GET_SCREEN_SIZE, null);
    }
    
    public void Start()
    {
        // Preloading in Start relies on Awake having already created _screenCache.
        foreach (ScreenType screenType in _screenSettings.PreloadedScreens)
        {
            PreloadScreen(screenType);
        }
    }

    /// <summary>
    /// Instantiates a screen's elements ahead of time and leaves them inactive. Types missing from
    /// the settings are skipped, and so are prefabs already cached.
    /// </summary>
    private void PreloadScreen(ScreenType screenType)
    {
        ScreenData screenData = _screenSettings.Screens.Find(item => item.ScreenType == screenType);
        if (screenData == null)
        {
            return;
        }

        foreach (ScreenElementData screenElementData in screenData.ScreenElements)
        {
            if (_screenCache.ContainsKey(screenElementData.ScreenElementPrefab))
            {
                continue;
            }

            GameObject screenElement = GetScreenElement(screenElementData.ScreenElementPrefab);
            screenElement.SetActive(false);
        }
    }
    
    private void OnFadeInterface(bool fade)
    {
        _topPanel.GetComponent<Common.LegacyAnimator.LegacyAnimator>().SetBool("isHidePanel", fade);
    }
    
    /// <summary>
    /// Pops screens one by one until the requested type is on top. If that type is not on the
    /// stack, every screen is popped and no top-changed event is posted.
    /// </summary>
    private void OnReturnToScreenWithType(ScreenType type)
    {
        while (_screenStack.Count > 0 &&
               _screenStack.Last().Type != type)
        {
            GoToPrevScreen();
        }

        if (_screenStack.Count > 0)
        {
            CommandsStreams.Main.OnNext(EVENT_TOP_SCREEN_CHANGED, _screenStack.Last().Type);
        }
    }

    private void OnShowTopPanel(bool show)
    {
        if (_topPanel != null)
        {
            _topPanel.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The window underlay and the bottom panel take opposite states, and the close button is told
    /// to take the bottom panel's state.
    /// </summary>
    private void OnShowWindow(bool show)
    {
        if (WindowsUnderlay != null)
        {
            WindowsUnderlay.gameObject.SetActive(show);

            if (show)
            {
                // Moving the underlay to the last sibling draws it above the screens opened so
                // far.
                WindowsUnderlay.transform.SetAsLastSibling();
            }
        }
        if (BottomPanel != null)
        {
            Debug.Log("Show " + show);
            BottomPanel.gameObject.SetActive(!show);
        }
        CommandsStreams.Main.OnNext("CloseButton.EventSetActive", !show);
    }

    /// <summary>
    /// Returns None for an empty stack, whereas GetActiveScreen returns Base in that case.
    /// </summary>
    private void OnGetActiveScreen(Action<ScreenType> callback)
    {
        callback(_screenStack.Count > 0 ? _screenStack[_screenStack.Count - 1].Type : ScreenType.None);
    }
    
    private void OnGetOpenedScreens(Action<List<ScreenType>> action)
    {
        var screens = new List<ScreenType>();
        foreach (Screen screenStruct in _screenStack)
        {
            ScreenData data = screenStruct.Data;
            // A screen whose instance is still being made (its scripts ask while it wakes) counts as opened.
            ScreenElementData element;
            // The cached value holds the instance, so activeSelf here reads the live element. Only
            // the first element is checked, and a screen with no elements is never reported.
            if (data.ScreenElements.Length > 0 && (!_screenCache.TryGetValue(data.ScreenElements[0].ScreenElementPrefab, out element) || element.ScreenElementPrefab.activeSelf))
            {
                screens.Add(data.ScreenType);
            }
        }

        action(screens);
    }
    
    public void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        Utils.DisposeAndSetNull(ref _loaderScreenController);
    }

    /// <summary>
    /// A story screen on top is popped together with the screen beneath it, so Back takes two steps
    /// there.
    /// </summary>
    private void OnEventBack()
    {
        if (_screenStack.Count <= 0)
        {
            return;
        }

        ScreenData prevScreenData = _screenStack[_screenStack.Count - 1].Data;

        
        if (UI.StoryController.StoryScreens.Contains(prevScreenData.ScreenType))
        {
            GoToPrevScreen();
        }
        
        GoToPrevScreen();
    }

    /// <summary>
    /// Hides the top screen's elements, removes its entry and then reactivates the screens that
    /// should show again beneath it.
    /// </summary>
    public void GoToPrevScreen()
    {
        if (_screenStack.Count <= 0)
        {
            return;
        }

        ScreenData screenData = _screenStack[_screenStack.Count - 1].Data;
        // Posted before the elements are hidden, while the closing screen is still visible; the
        // closed event follows after removal.
        CommandsStreams.Main.OnNext(EVENT_CLOSING_SCREEN, screenData.ScreenType);

        foreach (ScreenElementData screenElementData in screenData.ScreenElements)
        {
            _screenCache[screenElementData.ScreenElementPrefab].ScreenElementPrefab.SetActive(false);
        }

        _screenStack.RemoveAt(_screenStack.Count - 1);

        CommandsStreams.Main.OnNext(EVENT_SCREEN_CLOSED, screenData.ScreenType);

        if (_screenStack.Count > 0)
        {
            CommandsStreams.Main.OnNext(EVENT_TOP_SCREEN_CHANGED, _screenStack.Last().Type);
        }

        if (_screenStack.Count <= 0)
        {
            return;
        }

        // Walks down from the new top and collects screens until it reaches a non-modal screen
        // opened with HidePrev; that screen is included. Example: a stack [A non-modal HidePrev, B
        // HidePrev false, C modal] collects C, B, A.
        int scIndex = _screenStack.Count;

        var screensNeedReactivation = new List<Screen>();
        for (scIndex--; scIndex >= 0; scIndex--)
        {
            screensNeedReactivation.Add(_screenStack[scIndex]);
            if (!_screenStack[scIndex].Data.IsModalWindow && _screenStack[scIndex].HidePrev)
            {
                break;
            }
        }

        // Reversing activates the lowest screen first, so each SetAsLastSibling leaves the topmost
        // screen drawn last.
        screensNeedReactivation.Reverse();
        screensNeedReactivation.ForEach(ActivateScreenElements);
        UpdateBottomPanalVisibility();        
    }

    /// <summary>
    /// Context is re-applied only to elements that were inactive, so screens that stayed visible
    /// keep their current state.
    /// </summary>
    private void ActivateScreenElements(Screen screenData)
    {
        foreach (ScreenElementData element in screenData.Data.ScreenElements)
        {
            GameObject prefab = _screenCache[element.ScreenElementPrefab].ScreenElementPrefab;
            bool wasShown = prefab.activeSelf;
            prefab.SetActive(true);
            if (!wasShown)
            {
                InitWithContext(screenData.Context, prefab);
            }
            prefab.transform.SetAsLastSibling();
        }
    }
    
    private void GoToNextScreenWithContext(ScreenType screenType, bool shouldHidePrevScreen, object context)
    {
        ContextWrapper wrapper = null;
        var screenGuid = Guid.Empty;
        // A flow request arrives with a ContextWrapper; it is unwrapped here so screens receive
        // only the inner context, and the Guid goes onto the entry.
        if (Utils.GetFromContext(context, ref wrapper))
        {
            context = wrapper.Context;
            screenGuid = wrapper.ScreenGuid;
        }
        
        LogScreen(screenType);

        // Hides the elements of every screen on the stack, not just the top one. Elements of the
        // screen being opened are made active again by GetScreenElement below.
        if (shouldHidePrevScreen)
        {
            foreach (Screen screenStruct in _screenStack)
            {
                ScreenData screenData = screenStruct.Data;
                foreach (ScreenElementData screenElementData in screenData.ScreenElements)
                {
                    GameObject prefab = _screenCache[screenElementData.ScreenElementPrefab].ScreenElementPrefab;
                    prefab.SetActive(false);
                }
            }
        }

        // An unknown type is logged and nothing is pushed, although the hiding above has already
        // happened.
        ScreenData currentScreenData = _screenSettings.Screens.FirstOrDefault(screen => screen.ScreenType == screenType);
        if (currentScreenData == null)
        {
            Debug.LogError("No such ScreenType: " + screenType + Utils.F(" in Screens (scene: {0})", SceneManager.GetActiveScene().name));
            return;
        }

        // When the same type is already on top, its entry is reused. Its context changes and a flow
        // Guid, if given, replaces its Guid; the entry keeps its HidePrev, and no second entry is pushed.
        if (_screenStack.Count > 0 && _screenStack[_screenStack.Count - 1].Type == screenType)
        {
            Screen screen = _screenStack[_screenStack.Count - 1];
            screen.Context = context;
            if (screenGuid != Guid.Empty)
            {
                screen.ScreenGuid = screenGuid;
            }
            _screenStack[_screenStack.Count - 1] = screen;
        }
        else
        {
            _screenStack.Add(GetScreen(screenType, currentScreenData, shouldHidePrevScreen, context, screenGuid));
        }

        // Every element is brought to the front and given the context; InitWithContext does
        // nothing when the context is null.
        foreach (ScreenElementData screenElementData in currentScreenData.ScreenElements)
        {
            GameObject screenElement = GetScreenElement(screenElementData.ScreenElementPrefab);
            screenElement.transform.SetAsLastSibling();
            InitWithContext(context, screenElement);
        }

        UpdateBottomPanalVisibility();

        CommandsStreams.Main.OnNext(EVENT_SCREEN_OPENED, screenType);

        CommandsStreams.Main.OnNext(EVENT_TOP_SCREEN_CHANGED, _screenStack.Last().Type);
    }

    /// <summary>
    /// The stack is added to the log only while the flow queue has items, and the queue only when a
    /// flow is also running.
    /// </summary>
    private void LogScreen(ScreenType screenType)
    {
        string message = Utils.AddParam("OpenScreen", screenType);
        if (_screens.Count > 0)
        {
            message = Utils.AddParam(message, "stack", Utils.GetSeq(_screenStack.Select(s => s.Type.ToString()), ", "));
        }
        if (_isRunning && _screens.Count > 0)
        {
            message = Utils.AddParam(message, "flow queue", Utils.GetSeq(_screens.Select(s => s.Type.ToString()), ", "));
        }        
        Utils.Log(message);
    }

    /// <summary>
    /// Calls InitWithContext on each component of the root object that implements IInitWithContext.
    /// Components on child objects are not reached.
    /// </summary>
    private static void InitWithContext(object context, GameObject screenGameObject)
    {
        if (context != null)
        {
            foreach (var mono in screenGameObject.GetComponents<MonoBehaviour>())
            {
                var initWithContext = mono as IInitWithContext;
                if (initWithContext != null)
                {
                    initWithContext.InitWithContext(context);
                }
            }
        }
    }

    private Screen GetScreen(ScreenType type, ScreenData data, bool hidePrev, object context, Guid screenGuid)
    {
        return new Screen
        {
            Type = type,
            Data = data,
            HidePrev = hidePrev,
            Context = context,
            ScreenGuid = screenGuid
        };
    }

    /// <summary>
    /// The panel is active when the stack is empty or when every stacked type answers true to
    /// NeedShowBottomPanel, despite the local variable's name.
    /// </summary>
    private void UpdateBottomPanalVisibility()
    {
        if (BottomPanel == null)
        {
            return;
        }

        var shouldHideBottomPanel = _screenStack.Count == 0 ||
                                    _screenStack.All(item => item.Type.NeedShowBottomPanel());
        BottomPanel.gameObject.SetActive(shouldHideBottomPanel);
    }

    /// <summary>
    /// Returns the cached instance made active, or instantiates the prefab under this transform
    /// keeping local placement and caches it.
    /// </summary>
    private GameObject GetScreenElement(GameObject prefab)
    {
        GameObject result = null;
        if (_screenCache.ContainsKey(prefab))
        {
            result = _screenCache[prefab].ScreenElementPrefab;
            result.SetActive(true);
        }
        else
        {
            result = Instantiate(prefab);
            result.transform.SetParent(transform, false);
            _screenCache.Add(prefab, new ScreenElementData(result));
        }
        
        return result;
    }

    public void GoToNextScreen(ScreenType screenType, bool shouldHidePrevScreen = true)
    {
        GoToNextScreenWithContext(screenType, shouldHidePrevScreen, null);
    }
    
    /// <summary>
    /// Closing a screen below the top removes only its entry. It posts no closing or top-changed
    /// event and reactivates no other screens.
    /// </summary>
    private void OnCloseScreen(ScreenType type)
    {
        if (GetActiveScreen() == type)
        {
            GoToPrevScreen();
        }
        else
        {
            // When a type appears more than once, the entry nearest the top is removed.
            int screenIndex = _screenStack.FindLastIndex(data => data.Type == type);
            if (screenIndex >= 0)
            {
                ScreenData screenData = _screenStack[screenIndex].Data;

                foreach (ScreenElementData screenElementData in screenData.ScreenElements)
                {
                    _screenCache[screenElementData.ScreenElementPrefab].ScreenElementPrefab.SetActive(false);
                }

                _screenStack.RemoveAt(screenIndex);

                CommandsStreams.Main.OnNext(EVENT_SCREEN_CLOSED, screenData.ScreenType);
            }
        }
    }

    /// <summary>
    /// Closes the screen and drops its requests still waiting in the flow queue.
    /// </summary>
    public static void CloseAndRemoveFromFlow(ScreenType type)
    {
        // Queued flow entries of the type are dropped before the close is sent.
        CommandsStreams.Main.OnNext(EVENT_REMOVE_FROM_FLOW, type);
        CloseScreen(type);
    }

    /// <summary>
    /// Rebuilds the queue without the given type and keeps the order of the remaining items.
    /// </summary>
    private void OnRemoveFromFlow(ScreenType type)
    {
        var remaining = _screens.Where(item => item.Type != type).ToList();
        _screens.Clear();
        foreach (FlowScreenItem item in remaining)
        {
            _screens.Enqueue(item);
        }
    }

    public static void CloseScreen(ScreenType type)
    {
        CommandsStreams.Main.OnNext(EVENT_CLOSE_SCREEN, type);
        // Posted after every close request, whether or not that screen was on the stack.
        CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
    }
    
    public static void OpenScreen(ScreenType type, object context = null, bool shouldHidePrevScreen = false, bool isPreview = false)
    {
        // A non-null context takes the context event, and a ContextWrapper from the flow travels
        // this way as well.
        if (context != null)
        {
            CommandsStreams.Main.OnNext(EVENT_OPEN_SCREEN_WITH_CONTEXT, type, shouldHidePrevScreen, context);
            return;
        }

        CommandsStreams.Main.OnNext(EVENT_OPEN_SCREEN, type, shouldHidePrevScreen);
    }

    public static void OpenScreenAfter(List<ScreenType> screens, ScreenType type, object context = null, bool shouldHidePrevScreen = false)
    {  
        DoOnMainThread.Instance.StartCoroutine(WaitUntilScreensClose(screens, type, context, shouldHidePrevScreen));    
    }
    
    /// <summary>
    /// Checks the top screen every two frames and opens the screen once the top is none of the
    /// listed types. If the top already differs, it opens at once.
    /// </summary>
    private static IEnumerator WaitUntilScreensClose(List<ScreenType> screens, ScreenType type, object context = null, bool shouldHidePrevScreen = false)
    {
        while (screens.Contains(GetTopScreen()))
        {
            yield return null;
            yield return null;
        }
        OpenScreen(type, context, shouldHidePrevScreen);
    }
    
    public static void OpenInformationPopup(ServerData.Item item, int count)
    {
        OpenScreen(item.GetInfoScreenType(), Utils.WrapToContext(item, count));
    }

    public static void OpenInformationPopup(ServerData.MoneyType moneyType)
    {
        // Matches the money entry by the string form of the type's code. A missing entry shows a
        // count of 0.
        ServerSide.UserInfo.MoneyCount money = ServerSide.UserInfo.GetUserInfo().Money.Find(money1 => money1.Code == (moneyType.Code.ToString()));
        var count = 0;
        if (money != null)
        {
             count = money.Count.CurrentValue;
        }
        OpenInformationPopup(moneyType, count);
    }

    public static void OpenInformationPopup(ServerData.MoneyType moneyType, int count)
    {
        OpenScreen(ScreenType.ResourceInfoPopup, Utils.WrapToContext(moneyType, count));
    }

    public static void OpenInformationPopup(ServerData.Technology technology)
    {
        OpenScreen(ScreenType.TechnologyInfoPopup, Utils.WrapToContext(technology));
    }

    /// <summary>
    /// Stays None unless a subscribed handler calls back during OnNext.
    /// </summary>
    public static ScreenType GetTopScreen()
    {
        ScreenType screenType = ScreenType.None;
        CommandsStreams.Main.OnNext<Action<ScreenType>>(EVENT_GET_ACTIVE_SCREEN, (ScreenType type) => 
        {
            screenType = type;
        });
        return screenType;
    }
    
    /// <summary>
    /// Returns the live list, so callers' changes alter the stack itself.
    /// </summary>
    public List<Screen> GetScreenStack()
    {
        return _screenStack;
    }
    
    public ScreenType GetActiveScreen()
    {
        return _screenStack.Count > 0 ? _screenStack[_screenStack.Count - 1].Type : ScreenType.Base;
    }
    
    /// <summary>
    /// Returns an empty list when no handler answers; otherwise it returns the list the handler
    /// built.
    /// </summary>
    public static List<ScreenType> GetOpenedScreens()
    {
        var screens = new List<ScreenType>();
        CommandsStreams.Main.OnNext<Action<List<ScreenType>>>(EVENT_GET_OPENED_SCREENS, (List<ScreenType> openedScreens) =>
        {
            screens = openedScreens;
        });

        return screens;
    }
    
    public static bool IsGlobeOpened()
    {
        return GetOpenedScreens().Contains(ScreenType.GlobeScreen);
    }
    
    public static void FlowScreen(ScreenType screen, object context = null, bool shouldHidePrevScreen = false, Action callback = null)
    {
        var screenItem = new FlowScreenItem(screen, context, shouldHidePrevScreen);
        var screens = new List<FlowScreenItem> {screenItem};
        FlowScreens(screens, callback);
    }
    
    public static void FlowScreens(IEnumerable<FlowScreenItem> screens, Action callback = null)
    {
        CommandsStreams.Main.OnNext(EVENT_FLOW_SCREENS, screens, callback);
    }

    /// <summary>
    /// New items join the same queue. A flow already running picks them up, and their callback
    /// waits until that flow ends.
    /// </summary>
    private void FlowScreensInternal(IEnumerable<FlowScreenItem> screens, Action callback)
    {
        foreach (FlowScreenItem screen in screens)
        {
            _screens.Enqueue(screen);
        }
        
        Utils.PrintSeq(_screens.Select(s => s.Type.ToString()), ", ");
        
        if (!_isRunning)
        {
            StartCoroutine(FlowScreensRoutine(callback));
        }
        else if (callback != null)
        {
            StartCoroutine(InvokeAfterFlow(callback));
        }
    }

    /// <summary>
    /// Checks each frame and invokes the callback after the running flow has finished.
    /// </summary>
    private IEnumerator InvokeAfterFlow(Action callback)
    {
        while (_isRunning)
        {
            yield return null;
        }
        callback.SafeInvoke();
    }
    
    /// <summary>
    /// Each item is opened with a new Guid, then the routine waits for an entry carrying that Guid
    /// to appear and then to leave the stack. Reusing the top entry of the same type also satisfies
    /// the first wait.
    /// </summary>
    private IEnumerator FlowScreensRoutine(Action callback)
    {       
        do 
        {
            // Re-reading the queue each pass lets items added during the flow run in the same
            // routine.
            _isRunning = _screens.Count > 0;

            if (_isRunning)
            {
                FlowScreenItem screen = _screens.Dequeue();

                var screenGuid = Guid.NewGuid();
                var wrapper = new ContextWrapper(screenGuid, screen.Context);
                OpenScreen(screen.Type, wrapper, screen.ShouldHidePrevScreen);
                
                while (!ExistsInStack(screenGuid))
                {
                    yield return null;
                }
                
                while (ExistsInStack(screenGuid))
                {
                    yield return null;
                }
            }
            else
            {
                // Posted once the queue is empty, right before the loop ends and the routine's own
                // callback runs.
                CommandsStreams.Main.OnNext(EVENT_FLOW_SCREENS_FINISHED);
            }
            
        } while (_isRunning);
        callback.SafeInvoke();
    }
    
    private bool ExistsInStack(Guid screenGuid)
    {
        return _screenStack.Exists(s => s.ScreenGuid == screenGuid);
    }
    
    public void IsFlowRunning(Action<bool> action)
    {    
        action.SafeInvoke(_isRunning);
    }
    
    /// <summary>
    /// False whenever no handler answers, as well as when no flow is running.
    /// </summary>
    public static bool IsFlowRunning()
    {
        bool result = false;
        CommandsStreams.Main.OnNext<Action<bool>>(EVENT_IS_FLOW_RUNNING, (bool running) => 
        {
            result = running;
        });

        return result;
    }
}
