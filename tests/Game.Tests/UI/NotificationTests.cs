/*
 * Builds a Notification prefab and a UIManager by hand, with private serialized fields set by
 * reflection. It then checks that Notification.Show opens the screen with its text and that a
 * "HideNotification" Mecanim event closes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class NotificationTests
    {
        // A notification from any screen (the league screen, the globe, ...): Notification.Show opens the Notification
        // screen with the text, and the screen's animation event closes it.
        [Fact]
        public void ShowOpensTheNotificationScreenUntilItsAnimationHidesIt()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            var prefab = new GameObject("Notification", typeof(Animator));
            var notification = prefab.AddComponent<Notification>();
            var label = new GameObject("Text").AddComponent<Text>();
            label.transform.SetParent(prefab.transform, false);
            // _text is the label the screen fills in; it is set here as serialization would set
            // it.
            typeof(Notification).GetField("_text", field).SetValue(notification, label);
            // The prefab is registered under "UI/" plus the screen type, the path the manager
            // loads from.
            Resources.AddPlaceholder("UI/" + ScreenType.Notification, prefab);
            var settings = ScriptableObject.CreateInstance<ScreenSettings>();
            settings.PreloadedScreens = new List<ScreenType>();
            settings.Screens = new List<UIManager.ScreenData>
            {
                new UIManager.ScreenData { ScreenType = ScreenType.Notification, ScreenElements = new[] { new UIManager.ScreenElementData(prefab) } }
            };
            var go = new GameObject("UIManager");
            // The object stays inactive while the component is added, so Awake waits until
            // _screenSettings has been set.
            go.SetActive(false);
            var manager = go.AddComponent<UIManager>();
            typeof(UIManager).GetField("_screenSettings", field).SetValue(manager, settings);
            go.SetActive(true);
            // One frame lets Start run before any screen is opened.
            EngineLoop.RunFrame();

            Notification.Show("No technology to study");

            Assert.Equal(ScreenType.Notification, UIManager.GetTopScreen());
            // Single also asserts that exactly one screen instance was created under the manager.
            var shown = manager.transform.Cast<Transform>().Single().gameObject;
            Assert.True(shown.activeSelf);
            Assert.Equal("No technology to study", shown.GetComponentInChildren<Text>().text);

            // The event carries the event name and the screen's own object, which is how the
            // screen recognises it.
            CommandsStreams.Main.OnNext("MecanimEventBroadcaster.MecanimEvent", "HideNotification", shown);
            Assert.Equal(ScreenType.None, UIManager.GetTopScreen());
            Assert.False(shown.activeSelf);
        }
    }
}
