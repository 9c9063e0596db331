// The Base screen's buttons (the HUD): the globe button and the globe screen it opens, the task panel, the Futuris and
// helicopter offer widgets, the offer buttons and the coop store's button; the top panel with the league, profile,
// settings, science and bank buttons, one element that the Base and globe screens share (so the same league button goes
// to PvP over the globe).
using System.Collections.Generic;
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
            Clicked(globe.AddComponent<global::UI.OpenScreenOnClick>(), ScreenType.GlobeScreen, true);
            Hud(baseScreen.ScreenElements[0].ScreenElementPrefab);
            baseScreen.ScreenElements = new[] { baseScreen.ScreenElements[0], topPanel };
            settings.Screens.Add(new UIManager.ScreenData { ScreenType = ScreenType.GlobeScreen, ScreenElements = new[] { new UIManager.ScreenElementData(GlobeScreen()), topPanel } });
            // The UIManager's own panel over the screens, whose animator a terror assault's cut scene hides.
            StartObjects.Set(manager, "_topPanel", StartObjects.Child(manager.gameObject, "UITopPanel", typeof(RectTransform), typeof(Common.LegacyAnimator.LegacyAnimator)).transform);
        }

        // The top panel: the league button (OpenLeagueScreenOrPvpOnClick on the button's object, its onClick calling OnClick),
        // the profile, settings, science and bank buttons.
        private static GameObject TopPanel()
        {
            GameObject panel = StartObjects.Prefab("TopPanel", typeof(RectTransform));
            GameObject league = StartObjects.Child(panel, "LeagueButton", typeof(Image), typeof(Button));
            Clicked(league.AddComponent<global::UI.OpenLeagueScreenOrPvpOnClick>(), ScreenType.LeagueScreen);
            Clicked(StartObjects.Child(panel, "ProfileButton", typeof(Image), typeof(Button)).AddComponent<global::UI.OpenScreenOnClick>(), ScreenType.PlayerProfile);
            Clicked(StartObjects.Child(panel, "SettingsButton", typeof(Image), typeof(Button)).AddComponent<global::UI.OpenScreenOnClick>(), ScreenType.Settings);
            // The science level's button, whose screen lists the technologies coming with the next levels.
            Clicked(StartObjects.Child(panel, "ScienceButton", typeof(Image), typeof(Button)).AddComponent<global::UI.OpenScreenOnClick>(), ScreenType.ScienceProgressInfo, true);
            // The bank opens with a context, without which UIManager skips its set-up.
            var bank = StartObjects.Child(panel, "BankButton", typeof(Image), typeof(Button)).AddComponent<global::UI.Screens.Bank.OpenBankOnClick>();
            Clicked(bank, ScreenType.Bank, true);
            return panel;
        }

        // The Base screen's own widgets, each a button whose onClick the prefab points at its handler: the oldest task's
        // panel and the Futuris slot, shown on the Base screen only; the helicopter offer; the offer buttons; the coop
        // store.
        private static void Hud(GameObject screen)
        {
            var onBase = new List<ScreenType> { ScreenType.Base };
            var task = Widget<global::UI.Screens.Tasks.TaskPanel>(screen, "TaskPanel", "OnClick");
            StartObjects.Set(task, "_showOnScreens", onBase);
            var futuris = Widget<global::UI.Futuris.FuturisSlotView>(screen, "FuturisSlot", "OnButtonClick");
            StartObjects.Set(futuris, "_showOnScreens", onBase);
            Widget<global::UI.Screens.SpecialOffers.HelicopterOfferButton>(screen, "HelicopterOfferButton", "ShowHelicopterOfferScreen");
            // The offer buttons' row: its controller shows a copy of the widget prefab for each running offer.
            var offers = StartObjects.Child(screen, "OfferButtons", typeof(RectTransform)).AddComponent<global::UI.Screens.SpecialOffers.OfferButtonsController>();
            StartObjects.Set(offers, "_offerButtonsParent", offers.GetComponent<RectTransform>());
            StartObjects.Set(offers, "_offerButton", Widget<global::UI.Screens.SpecialOffers.SpecialOfferWidget>(StartObjects.Prefab("SpecialOfferWidget"), "OnClick"));
            // The coop store, like the bank, opens with a context, without which UIManager skips its set-up.
            var coopStore = StartObjects.Child(screen, "CoopStoreButton", typeof(Image), typeof(Button)).AddComponent<global::UI.OpenScreenOnClick>();
            Clicked(coopStore, ScreenType.CoopStore, true);
        }

        private static T Widget<T>(GameObject screen, string name, string method) where T : Component
        {
            return Widget<T>(StartObjects.Child(screen, name), method);
        }

        private static T Widget<T>(GameObject go, string method) where T : Component
        {
            foreach (System.Type part in new[] { typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button) })
            {
                go.AddComponent(part);
            }
            var widget = go.AddComponent<T>();
            StartObjects.Deserialized(widget, 3);
            FightScene.Fill(widget);
            ConsoleParts.Click(go, widget, method);
            return widget;
        }

        private static GameObject GlobeScreen()
        {
            GameObject prefab = StartObjects.Prefab("GlobeScreen", typeof(RectTransform), typeof(RawImage), typeof(Animator));
            var screen = prefab.AddComponent<global::UI.Screens.BaseMission.GlobeScreen>();
            StartObjects.Set(screen, "_actualButtonCG", StartObjects.Child(prefab, "Actual", typeof(CanvasGroup)).GetComponent<CanvasGroup>());
            Globe.Screen(prefab);
            // The quest panel, whose rows take a completed quest's reward.
            Screens.Prefab(typeof(global::UI.Screens.Quests.QuestPanel)).transform.SetParent(prefab.transform, false);
            return prefab;
        }

        // The opener's screen, and the button's persistent onClick call of its OnClick.
        private static void Clicked(global::UI.OpenScreenOnClick opener, ScreenType screen, bool emptyContext = false)
        {
            ConsoleParts.Click(opener.gameObject, BaseRooms.Opened(opener, screen, emptyContext), "OnClick");
        }
    }
}
