// The Base screen's buttons to the globe and to the league/PvP: the globe screen they open and the top panel with the
// league button, one element that the Base and globe screens share (so the same button goes to PvP over the globe).
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal static class BaseScreenButtons
    {
        public static void Add(UIManager manager)
        {
            var settings = (global::UI.ScreenSettings)typeof(UIManager).GetField("_screenSettings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            UIManager.ScreenData baseScreen = settings.Screens.Find(screen => screen.ScreenType == ScreenType.Base);
            var topPanel = new UIManager.ScreenElementData(TopPanel());
            GameObject globe = StartObjects.Child(baseScreen.ScreenElements[0].ScreenElementPrefab, "GlobeButton", typeof(Image), typeof(Button));
            var opener = globe.AddComponent<global::UI.OpenScreenOnClick>();
            StartObjects.Set(opener, "_initWithEmptyContext", true);
            Clicked(opener, ScreenType.GlobeScreen);
            baseScreen.ScreenElements = new[] { baseScreen.ScreenElements[0], topPanel };
            settings.Screens.Add(new UIManager.ScreenData { ScreenType = ScreenType.GlobeScreen, ScreenElements = new[] { new UIManager.ScreenElementData(GlobeScreen()), topPanel } });
        }

        // The top panel: the league button (OpenLeagueScreenOrPvpOnClick on the button's object, its onClick calling OnClick).
        private static GameObject TopPanel()
        {
            GameObject panel = StartObjects.Prefab("TopPanel", typeof(RectTransform));
            GameObject league = StartObjects.Child(panel, "LeagueButton", typeof(Image), typeof(Button));
            Clicked(league.AddComponent<global::UI.OpenLeagueScreenOrPvpOnClick>(), ScreenType.LeagueScreen);
            return panel;
        }

        private static GameObject GlobeScreen()
        {
            GameObject prefab = StartObjects.Prefab("GlobeScreen", typeof(RectTransform), typeof(RawImage), typeof(Animator));
            var screen = prefab.AddComponent<global::UI.Screens.BaseMission.GlobeScreen>();
            StartObjects.Set(screen, "_actualButtonCG", StartObjects.Child(prefab, "Actual", typeof(CanvasGroup)).GetComponent<CanvasGroup>());
            Globe.Screen(prefab);
            return prefab;
        }

        // The opener's screen, and the button's persistent onClick call of its OnClick.
        private static void Clicked(global::UI.OpenScreenOnClick opener, ScreenType screen)
        {
            opener.Screen = screen;
            var click = opener.gameObject.AddComponent<PersistentClick>();
            click.Target = opener;
            click.Method = "OnClick";
        }
    }
}
