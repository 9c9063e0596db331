/*
 * Exercises UIManager's screen stack through its static API. The tests cover opening with a
 * context, back navigation, reopening the top screen, closing by type and returning to a type.
 * They also cover flows that open queued screens frame by frame and the loader's per-holder
 * hiding. Each test resets the shared engine loop and command channels, then builds a manager from
 * entries whose prefabs are registered under "UI/" plus the type. Screens are found among the
 * manager's child objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI;
using UI.Screens;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class UIManagerTests
    {
        /// <summary>
        /// Binding flags for the private serialized fields set by reflection throughout.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        // The engine's part: the scene's UIManager with its ScreenSettings asset deserialized, then Awake and Start.
        static UIManager NewManager(params UIManager.ScreenData[] screens)
        {
            // An empty PreloadedScreens list keeps the settings from naming any screen to preload.
            var settings = ScriptableObject.CreateInstance<ScreenSettings>();
            settings.PreloadedScreens = new List<ScreenType>();
            settings.Screens = screens.ToList();
            var go = new GameObject("UIManager");
            // Inactive while the component is added, so Awake only runs after _screenSettings is
            // set; the frame afterwards runs Start.
            go.SetActive(false);
            var manager = go.AddComponent<UIManager>();
            typeof(UIManager).GetField("_screenSettings", Private).SetValue(manager, settings);
            go.SetActive(true);
            EngineLoop.RunFrame();
            return manager;
        }

        /// <summary>
        /// UIManager is driven through static calls and command channels, so both are cleared
        /// before every test.
        /// </summary>
        static void Reset()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
        }

        // A screen entry of the settings; its prefab is an asset, out of the scene.
        static UIManager.ScreenData Entry(ScreenType type, GameObject prefab)
        {
            Resources.AddPlaceholder("UI/" + type, prefab);
            return new UIManager.ScreenData { ScreenType = type, ScreenElements = new[] { new UIManager.ScreenElementData(prefab) } };
        }

        // A popup prefab (OkWindowPopup or OkCancelPopup) with its title and body labels wired as serialized.
        static GameObject PopupPrefab<T>(ScreenType type) where T : MonoBehaviour
        {
            // The root is named after the screen type, which is what Shown matches on.
            var root = new GameObject(type.ToString());
            var popup = root.AddComponent<T>();
            var title = new GameObject("Title").AddComponent<Text>();
            var body = new GameObject("Body").AddComponent<Text>();
            title.transform.SetParent(root.transform, false);
            body.transform.SetParent(root.transform, false);
            // _titleLabels takes an array, and _bodyLabel a single label.
            typeof(T).GetField("_titleLabels", Private).SetValue(popup, new[] { title });
            typeof(T).GetField("_bodyLabel", Private).SetValue(popup, body);
            return root;
        }

        static GameObject OkWindowPrefab()
        {
            return PopupPrefab<OkWindowPopup>(ScreenType.OkWindowPopup);
        }

        static GameObject OkCancelPrefab()
        {
            return PopupPrefab<OkCancelPopup>(ScreenType.OkCancelPopup);
        }

        static GameObject Shown(UIManager manager, ScreenType type)
        {
            // Matches by name prefix. Single fails on none or several matches, so it also asserts
            // that only one instance of the type exists.
            return manager.transform.Cast<Transform>().Select(t => t.gameObject).Single(g => g.name.StartsWith(type.ToString()));
        }

        static string Body(GameObject screen)
        {
            return screen.transform.Find("Body").GetComponent<Text>().text;
        }

        static OkWindowPopup.Content Content(string body)
        {
            return new OkWindowPopup.Content { Header = "Title", Body = body };
        }

        static OkCancelPopup.Content Question(string body)
        {
            return new OkCancelPopup.Content { Header = "Title", Body = body };
        }

        [Fact]
        public void OpenedScreenGetsItsContextAndItsOwnButtonClosesIt()
        {
            Reset();
            var manager = NewManager(Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));

            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("Saved"));

            var screen = Shown(manager, ScreenType.OkWindowPopup);
            Assert.True(screen.activeSelf);
            Assert.Equal("Saved", Body(screen));
            Assert.Equal("Title", screen.transform.Find("Title").GetComponent<Text>().text);
            Assert.Equal(ScreenType.OkWindowPopup, UIManager.GetTopScreen());

            // The popup's own click handler closes it and empties the stack.
            screen.GetComponent<OkWindowPopup>().OnClick();

            Assert.False(screen.activeSelf);
            Assert.Equal(ScreenType.None, UIManager.GetTopScreen());
        }

        [Fact]
        public void BackReshowsScreensDownToTheOneThatHidItsPredecessors()
        {
            Reset();
            var manager = NewManager(
                Entry(ScreenType.ShieldInfo, new GameObject("ShieldInfo", typeof(ShieldInfoScreen))),
                Entry(ScreenType.OkCancelPopup, OkCancelPrefab()),
                Entry(ScreenType.OkWindowPopup, OkWindowPrefab()),
                Entry(ScreenType.Dialog, new GameObject("Dialog")));

            UIManager.OpenScreen(ScreenType.ShieldInfo);
            // The true argument makes this popup hide the ShieldInfo screen under it. The next
            // popup, opened without it, leaves the OkCancelPopup visible.
            UIManager.OpenScreen(ScreenType.OkCancelPopup, Question("middle"), true);
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("top"));
            var bottom = Shown(manager, ScreenType.ShieldInfo);
            var middle = Shown(manager, ScreenType.OkCancelPopup);
            var top = Shown(manager, ScreenType.OkWindowPopup);
            Assert.False(bottom.activeSelf);
            Assert.True(middle.activeSelf && top.activeSelf);

            // The first back reshows only the OkCancelPopup, because the ShieldInfo screen was
            // hidden by that popup and not by the top.
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            Assert.False(top.activeSelf);
            Assert.True(middle.activeSelf);
            Assert.False(bottom.activeSelf);
            Assert.Equal(ScreenType.OkCancelPopup, UIManager.GetTopScreen());

            // Popping the screen that hid its predecessors brings ShieldInfo back.
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            Assert.True(bottom.activeSelf);
            Assert.Equal(ScreenType.ShieldInfo, UIManager.GetTopScreen());

            // A story screen on top goes back together with the screen under it.
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("under story"));
            UIManager.OpenScreen(ScreenType.Dialog);
            // A single back pops both the Dialog and the OkWindowPopup under it.
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            Assert.Equal(ScreenType.ShieldInfo, UIManager.GetTopScreen());
        }

        [Fact]
        public void OpeningTheTopScreenAgainReusesItsEntryAndInstanceWithTheNewContext()
        {
            Reset();
            var manager = NewManager(Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));

            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("first"));
            // Reopening the top type refills the same instance, so the body shows "second" and
            // there is still one child and one stack entry.
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("second"));

            Assert.Equal(1, manager.transform.childCount);
            Assert.Equal("second", Body(Shown(manager, ScreenType.OkWindowPopup)));
            Assert.Single(manager.GetScreenStack());

            // One back empties the stack, so the repeated open added no second entry.
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            Assert.Equal(ScreenType.None, UIManager.GetTopScreen());
        }

        [Fact]
        public void ClosingByTypeRemovesAScreenBelowTheTopAndReturningPopsDownToTheType()
        {
            Reset();
            var manager = NewManager(
                Entry(ScreenType.ShieldInfo, new GameObject("ShieldInfo", typeof(ShieldInfoScreen))),
                Entry(ScreenType.OkCancelPopup, OkCancelPrefab()),
                Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));
            UIManager.OpenScreen(ScreenType.ShieldInfo);
            UIManager.OpenScreen(ScreenType.OkCancelPopup, Question("middle"));
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("top"));

            // Closing a screen below the top hides it but leaves the top unchanged.
            UIManager.CloseScreen(ScreenType.OkCancelPopup);
            Assert.False(Shown(manager, ScreenType.OkCancelPopup).activeSelf);
            Assert.True(Shown(manager, ScreenType.OkWindowPopup).activeSelf);
            Assert.Equal(ScreenType.OkWindowPopup, UIManager.GetTopScreen());

            UIManager.OpenScreen(ScreenType.OkCancelPopup, Question("again"));
            // Returning to ShieldInfo pops everything above it, and the stack is left with
            // ShieldInfo alone.
            CommandsStreams.Main.OnNext(UIManager.EVENT_RETURN_TO_SCREEN_WITH_TYPE, ScreenType.ShieldInfo);
            Assert.Equal(new[] { ScreenType.ShieldInfo }, manager.GetScreenStack().Select(s => s.Type));
            Assert.False(Shown(manager, ScreenType.OkWindowPopup).activeSelf);

            // A type without a screen entry opens nothing.
            UIManager.OpenScreen(ScreenType.Loader, Content("none"));
            Assert.Equal(ScreenType.ShieldInfo, UIManager.GetTopScreen());
        }

        [Fact]
        public void FlowOpensScreensOneAfterAnotherAndCallsBackWhenTheLastCloses()
        {
            Reset();
            var manager = NewManager(
                Entry(ScreenType.OkCancelPopup, OkCancelPrefab()),
                Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));
            int calls = 0;
            int finished = 0;
            // It starts at Base, so reading None at the end proves the handler ran and saw an
            // empty stack.
            var topWhenOk = ScreenType.Base;
            CommandsStreams.Main.Subscribe(UIManager.EVENT_FLOW_SCREENS_FINISHED, () => finished++);

            UIManager.FlowScreens(new[]
            {
                new UIManager.FlowScreenItem(ScreenType.OkWindowPopup, Content("first")),
                new UIManager.FlowScreenItem(ScreenType.OkCancelPopup, new OkCancelPopup.Content { Body = "second", Handler = () => topWhenOk = UIManager.GetTopScreen() })
            }, () => calls++);

            // The first item opens at once, inside the FlowScreens call.
            Assert.Equal(ScreenType.OkWindowPopup, UIManager.GetTopScreen());
            Assert.Equal("first", Body(Shown(manager, ScreenType.OkWindowPopup)));
            Assert.True(UIManager.IsFlowRunning());
            // A frame alone doesn't advance the flow while its screen is open.
            EngineLoop.RunFrame();
            Assert.Equal(ScreenType.OkWindowPopup, UIManager.GetTopScreen());

            UIManager.CloseScreen(ScreenType.OkWindowPopup);
            // The next item is read only after a frame following the close.
            EngineLoop.RunFrame();
            Assert.Equal(ScreenType.OkCancelPopup, UIManager.GetTopScreen());
            Assert.Equal("second", Body(Shown(manager, ScreenType.OkCancelPopup)));
            Assert.Equal(0, calls);

            Shown(manager, ScreenType.OkCancelPopup).GetComponent<OkCancelPopup>().OnOkClick();
            // The OK handler runs after the popup has already left the stack.
            Assert.Equal(ScreenType.None, topWhenOk);
            EngineLoop.RunFrame();
            // The flow callback and EVENT_FLOW_SCREENS_FINISHED each fire once, after the frame
            // that follows the last close.
            Assert.Equal(1, calls);
            Assert.Equal(1, finished);
            Assert.False(UIManager.IsFlowRunning());
        }

        [Fact]
        public void LoaderStaysOpenUntilItsLastHolderHidesIt()
        {
            Reset();
            var prefab = new GameObject("Loader");
            var loader = prefab.AddComponent<LoadingLoopScreen>();
            typeof(LoadingLoopScreen).GetField("_fakeBackground", Private).SetValue(loader, prefab.AddComponent<Image>());
            typeof(LoadingLoopScreen).GetField("_enableFakeBackground", Private).SetValue(loader, new List<ScreenType>());
            var manager = NewManager(Entry(ScreenType.Loader, prefab));
            object first = new object(), second = new object();

            // Two holders for one loader: the holders go from {first, second} to {second}, and
            // only then to none.
            LoaderScreenController.ShowLoader(first);
            LoaderScreenController.ShowLoader(second);
            // A second show adds no second loader to the stack.
            Assert.Single(manager.GetScreenStack());
            Assert.Equal(ScreenType.Loader, UIManager.GetTopScreen());

            LoaderScreenController.HideLoader(first);
            // Hiding first twice doesn't release second's hold, so the loader stays on top.
            LoaderScreenController.HideLoader(first);
            Assert.Equal(ScreenType.Loader, UIManager.GetTopScreen());

            LoaderScreenController.HideLoader(second);
            Assert.Equal(ScreenType.None, UIManager.GetTopScreen());
            Assert.False(Shown(manager, ScreenType.Loader).activeSelf);
        }

        [Fact]
        public void FlowOfTheScreenAlreadyOnTopGoesOnToTheNextQueuedScreenWhenItCloses()
        {
            Reset();
            var manager = NewManager(
                Entry(ScreenType.OkCancelPopup, OkCancelPrefab()),
                Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Content("opened"));

            UIManager.FlowScreens(new[]
            {
                new UIManager.FlowScreenItem(ScreenType.OkWindowPopup, Content("flow")),
                new UIManager.FlowScreenItem(ScreenType.OkCancelPopup, Question("next"))
            });
            // A flow whose first type is already on top reuses that screen and replaces its body
            // with "flow".
            Assert.Equal("flow", Body(Shown(manager, ScreenType.OkWindowPopup)));
            EngineLoop.RunFrame();

            UIManager.CloseScreen(ScreenType.OkWindowPopup);
            EngineLoop.RunFrame();
            // Closing that screen moves the flow on to its next queued item.
            Assert.Equal(ScreenType.OkCancelPopup, UIManager.GetTopScreen());
            Assert.Equal("next", Body(Shown(manager, ScreenType.OkCancelPopup)));
        }

        [Fact]
        public void FlowRequestedWhileAnotherRunsIsCalledBackAfterItsScreen()
        {
            Reset();
            var manager = NewManager(
                Entry(ScreenType.OkCancelPopup, OkCancelPrefab()),
                Entry(ScreenType.OkWindowPopup, OkWindowPrefab()));
            int first = 0, second = 0;

            UIManager.FlowScreen(ScreenType.OkWindowPopup, Content("first"), false, () => first++);
            // Requested while the first flow runs, this screen is queued behind it, each with its
            // own callback.
            UIManager.FlowScreen(ScreenType.OkCancelPopup, Question("second"), false, () => second++);
            EngineLoop.RunFrame();

            UIManager.CloseScreen(ScreenType.OkWindowPopup);
            EngineLoop.RunFrame();
            Assert.Equal(ScreenType.OkCancelPopup, UIManager.GetTopScreen());
            // The second callback waits until its own screen closes.
            Assert.Equal(0, second);

            Shown(manager, ScreenType.OkCancelPopup).GetComponent<OkCancelPopup>().OnOkClick();
            EngineLoop.RunFrame();
            // Both callbacks are counted only after two frames following the last close.
            EngineLoop.RunFrame();
            Assert.Equal(1, first);
            Assert.Equal(1, second);
        }
    }
}
