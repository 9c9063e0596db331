// The engine's part of the fight prepare screen (ScreenType.MissionPrepare), which the console's fight list, the globe
// and the PvP entry open in Base: its prefab made with the game's own classes, its parts blank children; and the coop
// invitation banner, whose acceptance opens it.
using System.Collections.Generic;
using UI;
using UI.Screens.CompanionsProfile;
using UI.Screens.FightPrepare;
using UI.Screens.FightPrepare.Companions;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class FightPrepare
    {
        public static GameObject Prefab()
        {
            var prefab = StartObjects.Prefab("FightPrepareScreen", typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
            var screen = prefab.AddComponent<FightPrepareScreen>();
            StartObjects.Deserialized(screen, 3);
            // The ready button, whose onClick the prefab points at the screen's OnButtonOKClick.
            var ready = ConsoleParts.Click(StartObjects.Child(prefab, "Ready", typeof(Image), typeof(Button)), screen, "OnButtonOKClick");
            StartObjects.Set(screen, "_readyButton", ready.GetComponent<Button>());
            // The enemies button, which shows and hides the enemies panel, and a terror assault's back button; each shown
            // while its animator's bool is on (the enemies animator's isActive, the screen's ShowBackButton).
            var showEnemies = prefab.AddComponent<StateShows>();
            showEnemies.Animator = StartObjects.Child(prefab, "EnemiesAnimator", typeof(Animator)).GetComponent<Animator>();
            StartObjects.Set(screen, "_enemiesAnimator", showEnemies.Animator);
            showEnemies.Bool = "isActive";
            showEnemies.Part = ConsoleParts.Click(StartObjects.Child(prefab, "ShowEnemies", typeof(Image), typeof(Button)), screen, "OnShowEnemies").gameObject;
            var backToAssault = prefab.AddComponent<StateShows>();
            backToAssault.Animator = prefab.GetComponent<Animator>();
            backToAssault.Bool = "ShowBackButton";
            backToAssault.Part = ConsoleParts.Click(StartObjects.Child(prefab, "BackToAssault", typeof(Image), typeof(Button)), screen, "OnBackToAssaultClick").gameObject;
            // The weapon and the companion selection lists, shown over the screen; the weapon list holds the weapon
            // container (the recommended kinds and their lists), the companion list (which CompanionItem shows) the user's
            // companions, a row's tap (CompanionItemInList) equips its companion.
            var weapons = StartObjects.Child(prefab, "WeaponSelection", typeof(RectTransform));
            var companions = StartObjects.Child(prefab, "CompanionSelection", typeof(RectTransform));
            StartObjects.Set(screen, "_selectionSlots", new List<GameObject> { weapons, companions });
            var list = Part<FightPrepareCompanionList>(companions, "CompanionList");
            list.ScrollRect = StartObjects.Child(companions, "CompanionScroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<RectTransform>();
            list.ScrollRect.GetComponent<ScrollRect>().content = StartObjects.Child(list.ScrollRect.gameObject, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
            list.Item = Screens.Prefab(typeof(CompanionItemInList));
            ConsoleParts.Click(StartObjects.Child(prefab, "CompanionItem", typeof(Image), typeof(Button)), screen, "OnCompanionItemClick");
            var container = Part<WeaponContainer>(weapons, "WeaponContainer");
            StartObjects.Set(container, "_fraction", new WeaponContainer.FractionView
            {
                Name = StartObjects.Child(container.gameObject, "FractionName", typeof(Text)).GetComponent<Text>(),
                Icon = StartObjects.Child(container.gameObject, "FractionIcon", typeof(Image)).GetComponent<Image>()
            });
            StartObjects.Set(screen, "_weaponContainer", container);
            // The two weapon slots' toggles, which follow the coop controller's state.
            var coop = Part<CoopController>(prefab, "CoopController");
            StartObjects.Set(screen, "_coopController", coop);
            // The coop panel's close, which leaves the coop (coopCancel).
            ConsoleParts.Click(StartObjects.Child(coop.gameObject, "CloseButtonClicked", typeof(Image), typeof(Button)), coop, "OnCloseButtonClicked");
            var toggles = new List<FightPrepareWeaponToogle>();
            for (int slot = 0; slot < 2; slot++)
            {
                var toggle = Part<FightPrepareWeaponToogle>(prefab, "WeaponToggle" + slot);
                StartObjects.Set(toggle, "_slot", slot);
                StartObjects.Set(toggle, "_coopController", coop);
                toggles.Add(toggle);
            }
            StartObjects.Set(screen, "_weaponSelectionToogles", toggles);
            // The consumables: the list in its scroll and the item each owned consumable gets.
            var scroll = StartObjects.Child(prefab, "ConsumableScroll", typeof(RectTransform));
            StartObjects.Set(screen, "_consumableList", StartObjects.Child(scroll, "ConsumableList", typeof(RectTransform)).transform);
            var item = StartObjects.Prefab("FightPrepareConsumableItem", typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
            var image = StartObjects.Child(item, "Image", typeof(Image), typeof(ImageOutline));
            StartObjects.Set(FightScene.Add(item, typeof(FightPrepareConsumableItem)), "_image", image.GetComponent<Image>());
            // Its tap opens the item's information, its checkbox's (Trigger) takes it into the fight.
            ConsoleParts.Click(StartObjects.Child(item, "FightPrepareConsumableItem", typeof(Image), typeof(Button)), item.GetComponent<FightPrepareConsumableItem>(), "OnClick");
            ConsoleParts.Click(StartObjects.Child(item, "Trigger", typeof(Image), typeof(Button)), item.GetComponent<FightPrepareConsumableItem>(), "OnTriggerClick");
            Filled(item);
            StartObjects.Set(screen, "_consumableItem", item);
            // The enemies panel's list.
            var enemies = new EnemiesList();
            StartObjects.Set(enemies, "_enemyItem", Screens.Prefab(typeof(EnemyItem)).GetComponent<EnemyItem>());
            StartObjects.Set(enemies, "_enemiesGrid", StartObjects.Child(prefab, "EnemiesGrid", typeof(RectTransform)).GetComponent<RectTransform>());
            StartObjects.Set(screen, "_enemiesList", enemies);
            // A consumable slot (the grenade launcher's), whose tap shows the store panel of its item, and the panel's Buy
            // button, which buys it.
            var launcher = StartObjects.Child(prefab, "Launcher", typeof(Image), typeof(Button), typeof(Animator));
            StartObjects.Set(launcher.AddComponent<FightPrepareConsumableButton>(), "_type", ConsumableType.Launcher);
            ConsoleParts.Click(launcher, launcher.GetComponent<FightPrepareConsumableButton>(), "OnClick");
            var store = Part<StorePanel>(prefab, "StorePanel");
            ConsoleParts.Click(StartObjects.Child(store.gameObject, "Buy", typeof(Image), typeof(Button)), store, "OnBuy");
            StartObjects.Set(screen, "_storePanel", store);
            // The PvP countdown's digits, blank art where its view loads them.
            var digits = ScriptableObject.CreateInstance<global::UI.Screens.FightPrepare.Pvp.TimerDigits>();
            var digit = Screens.BlankSprite();
            StartObjects.Set(digits, "_digitSprites", new[] { digit, digit, digit, digit, digit, digit, digit, digit, digit, digit });
            Resources.AddPlaceholder("UI/Icons/TimerDigits", digits);
            // The rest (labels, animators, the coop toggle, the PvP controller, the energy indicator,
            // the drag listeners) are blank children.
            Filled(prefab);
            return prefab;
        }

        // The coop and PvP invitation banner over Base's screens; a tap on it (CoopInvite) accepts the invitation shown, and
        // reaches it only while the banner shows.
        public static void CreateCoopPvpNotifier()
        {
            StartObjects.Create<CoopPvpNotifier>("CoopPvpNotifier", notifier =>
            {
                notifier.gameObject.AddComponent<Common.LegacyAnimator.LegacyAnimator>();
                StartObjects.Set(notifier, "_userName", StartObjects.Child(notifier.gameObject, "UserName", typeof(Text)).GetComponent<Text>());
                var stars = ScriptableObject.CreateInstance<global::UI.Screens.BaseMission.StarsSettings>();
                StartObjects.Deserialized(stars, 1);
                StartObjects.Set(notifier, "_starsSettings", stars);
                var invite = StartObjects.Child(notifier.gameObject, "CoopInvite", typeof(Image), typeof(Button));
                invite.AddComponent<InviteBannerButton>().Notifier = notifier;
                ConsoleParts.Click(invite, invite.GetComponent<InviteBannerButton>(), "OnClick");
            });
        }

        // A child with the component, as the engine's serializer loads it.
        private static T Part<T>(GameObject parent, string name) where T : Component
        {
            var component = StartObjects.Child(parent, name).AddComponent<T>();
            StartObjects.Deserialized(component, 3);
            return component;
        }

        // The game's components under the object, and the parts theirs point at, get their parts as blank children.
        internal static void Filled(GameObject go)
        {
            for (int depth = 0; depth < 3; depth++)
            {
                foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (behaviour.GetType().Assembly == typeof(FightPrepareScreen).Assembly)
                    {
                        FightScene.Fill(behaviour);
                    }
                }
            }
        }
    }
}
