// The engine's part of the Base scene's rooms: each room's objects as the scene holds them under the room's SceneEnabler,
// made with the game's own classes and their parts blank children. Each is a named object that a tap reaches: a button
// whose onClick the scene points at its handler, or a collider that the engine hands the touch (OnMouseDown). Also the
// polygon's base-defence menu and the story the StoryController holds.
using System;
using System.Collections.Generic;
using System.Reflection;
using BaseScene;
using Common.LegacyAnimator;
using UI;
using UI.Polygon;
using UI.Polygon.Platz;
using UI.Screens.CompanionsProfile;
using UI.Screens.Helicopters;
using UI.Screens.KnowledgeDatabase;
using UI.Screens.Mail;
using UI.Screens.Mine.Drones;
using UI.Screens.PlayerProfile;
using UI.Screens.PlayerProfile.Weapons;
using UI.Screens.PsiCapsule;
using UI.Screens.SpecialOffers;
using UI.Screens.Story;
using UI.Screens.TechnologiesList;
using UI.Screens.WeaponProduction.ProductionHud;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BaseSceneType = UI.BottomConroller.BaseSceneType;

namespace Example
{
    internal static class BaseRooms
    {
        // The room's objects under one root, which the room's SceneEnabler shows while the room is on.
        public static GameObject Objects(BaseSceneType room)
        {
            var root = new GameObject(room + "Objects");
            root.SetActive(false);
            switch (room)
            {
                case BaseSceneType.Center:
                    // The drone with the ad chest, and the incoming dialogs' holograms (the center's, as its notifications
                    // say): a view per character and the notifier; the center's hologram, which a waiting dialog turns off.
                    Tapped<ChestDroneController>(root, "ChestDrone", "OnClick");
                    var hologram = StartObjects.Child(root, "Hologram").AddComponent<HologramController>();
                    var dialogs = Opener<IncomingDialogManager>(root, "IncomingDialog", ScreenType.Dialog);
                    StartObjects.Set(dialogs, "_hologramController", hologram);
                    var views = new List<IncomingDialogManager.CharacterView>();
                    foreach (ServerData.IncomingDialog.HologramCharacterE character in Enum.GetValues(typeof(ServerData.IncomingDialog.HologramCharacterE)))
                    {
                        views.Add(new IncomingDialogManager.CharacterView { Character = character, View = StartObjects.Child(dialogs.gameObject, character + "View") });
                    }
                    StartObjects.Set(dialogs, "_characterViews", views);
                    break;
                case BaseSceneType.Hq:
                    // The terminals, each with its opener; the hologram of the player's profile, tapped on its collider.
                    Terminal<MailTerminalHudController>(root, "MailTerminal", ScreenType.MailScreen);
                    Terminal<KnowledgeDatabaseHudController>(root, "KnowledgeDatabaseTerminal", ScreenType.KnowledgeDatabase);
                    Terminal<OffersTerminalHudController>(root, "OffersTerminal", ScreenType.SpecialOffers);
                    StartObjects.Child(root, "ProfileHologram", typeof(BoxCollider)).AddComponent<TapOnCollider>().Screen = ScreenType.PlayerProfile;
                    break;
                case BaseSceneType.Lab:
                    Opener<TechnologyHandler>(root, "Technologies", ScreenType.Laboratory);
                    StartObjects.Child(root, "LabResearchHud").AddComponent<LabResearchHudController>();
                    Opener<OpenReactor>(root, "Reactor", ScreenType.Reactor);
                    break;
                case BaseSceneType.Production:
                    Opener<ProductionButtonClickHandler>(root, "Production", ScreenType.WeaponProduction);
                    // The production's HUD: its label, timer and icon, and the legacy animator of its states.
                    var hud = StartObjects.Child(root, "ProductionHud").AddComponent<ProductionHudController>();
                    var states = new ProductionHudAnimator();
                    StartObjects.Set(states, "_animator", StartObjects.Child(hud.gameObject, "ProductionAnimator", typeof(Animator)).AddComponent<LegacyAnimator>());
                    StartObjects.Set(hud, "_productionAnimator", states);
                    // The stack of produced items: its item prefab, and a decoration shown while it holds items.
                    var stack = StartObjects.Child(root, "ProductionHudStack");
                    StartObjects.Child(stack, "Background", typeof(Image));
                    GameObject item = StartObjects.Prefab("ProductionHudStackItem", typeof(RectTransform));
                    StartObjects.Set(stack.AddComponent<ProductionHudStack>(), "_productionHudStackItemPrefab", item.AddComponent<ProductionHudStackItem>());
                    FightPrepare.Filled(item);
                    Opener<WeaponUpgradeHandler>(root, "WeaponUpgrade", ScreenType.WeaponUpgradeSelect);
                    Opener<OpenScreenOnClick>(root, "ArmorUpgrade", ScreenType.ArmorUpgrade);
                    break;
                case BaseSceneType.Hangar:
                    Opener<HangarDroneHandler>(root, "Drones", ScreenType.DronesInfo);
                    Opener<CompanionsScreenOpenOnClick>(root, "Companions", ScreenType.CompanionsProfile);
                    Opener<OpenScreenOnClick>(root, "Helicopters", ScreenType.Helicopters);
                    Opener<OpenScreenOnClick>(root, "AirDefence", ScreenType.AirDefenceScreen);
                    // The crafting of helicopter mods of one skill, showing the best crafted one.
                    StartObjects.Set(Tapped<OpenCraftScreenButton>(root, "Craft", "OpenScreen"), "_skillName", "HELICOPTER_DISTANCE");
                    Opener<OpenScreenOnClick>(root, "PsiCapsule", ScreenType.PsiCapsuleScreen).gameObject.AddComponent<PsiCapsuleScreenListener>();
                    break;
                case BaseSceneType.Polygon:
                    // The holographic table, whose tap opens the base-defence menu through the polygon's manager.
                    Tapped<TableTouchHandler>(root, "HolographicTable", "OnClick");
                    new GameObject("PolygonManager", typeof(PolygonManager));
                    // The base's slots on the polygon's ground, each with the collider a tap's ray hits and the event
                    // trigger whose click calls the click handler (on the canvas the polygon's camera sees), which opens
                    // the slot nearest the touch and wakes after them (it collects them then); the base camera and the
                    // polygon's, between which the camera manager switches.
                    var handler = StartObjects.Child(root, "PlatzCanvas", typeof(Canvas), typeof(PlatzClickHandler)).GetComponent<PlatzClickHandler>();
                    for (int i = 0; i < ServerSide.BaseInfo.QUANTITY; i++)
                    {
                        var slot = StartObjects.Child(root, "PlatzSlot" + (i + 1), typeof(BoxCollider), typeof(PlatzSlot), typeof(EventTrigger));
                        slot.transform.position = new Vector3(2f * i, 0f, 0f);
                        FightHud.Entry(slot.GetComponent<EventTrigger>(), EventTriggerType.PointerClick, handler.OnClick);
                    }
                    handler.transform.SetAsLastSibling();
                    StartObjects.Create<ImageEffects.CameraManager>("CameraManager", cameras =>
                    {
                        StartObjects.Set(cameras, "_commonCamera", StartObjects.Child(cameras.gameObject, "BaseCamera", typeof(Camera)).GetComponent<Camera>());
                        StartObjects.Set(cameras, "_polygonCamera", StartObjects.Child(cameras.gameObject, "PolygonCamera", typeof(Camera)).GetComponent<Camera>());
                    });
                    break;
            }
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                StartObjects.Deserialized(behaviour, 3);
            }
            FightPrepare.Filled(root);
            Screens.Rowed(root);
            // As the scene holds them before any room load: the Center's on (the base's first view), the others off until
            // their room loads.
            root.SetActive(room == BaseSceneType.Center);
            return root;
        }

        // The polygon's base-defence menu (ScreenType.BaseDefenceMenu): the test button, from which its test controller
        // starts the base-defence test, and its close button.
        public static GameObject DefenceMenu()
        {
            GameObject prefab = StartObjects.Prefab("BaseDefenceMenu", typeof(RectTransform), typeof(Animator));
            var menu = prefab.AddComponent<BaseDefenceMenu>();
            var settings = new BaseDefenceTestController.BaseDefenceTestControllerSettings();
            StartObjects.Set(settings, "_button", StartObjects.Child(prefab, "BaseDefenceTest", typeof(Image), typeof(Button)).GetComponent<Button>());
            StartObjects.Set(menu, "_testControllerSettings", settings);
            ConsoleParts.Click(StartObjects.Child(prefab, "Close", typeof(Image), typeof(Button)), menu, "OnCloseClick");
            return prefab;
        }

        // The story controller's stories: one that the Base's first load starts, a dialog.
        public static void Stories(StoryController controller)
        {
            var story = new StoryController.Story();
            StartObjects.Deserialized(story, 3);
            story.Identifier = "Base";
            var dialog = new StoryController.StoryItem { StoryItemType = StoryController.StoryItemTypeE.Dialog };
            StartObjects.Deserialized(dialog, 3);
            dialog.StoryItemDialog.DialogCode = "Base";
            dialog.StoryItemDialog.Description = "Base dialog";
            story.StoryItems.Add(dialog);
            StartObjects.Set(controller, "_stories", new List<StoryController.Story> { story });
            StartObjects.Set(controller.gameObject.AddComponent<OpenStoryOnStart>(), "_identifier", story.Identifier);
        }

        // A terminal: its badge controller on a legacy animator, and the opener of its screen.
        private static void Terminal<T>(GameObject root, string name, ScreenType screen) where T : Component
        {
            Opener<OpenScreenOnClick>(root, name, screen).gameObject.AddComponent<LegacyAnimator>().gameObject.AddComponent<T>();
        }

        // An opener opens its screen with an empty context, without which UIManager skips the screen's set-up (a room's
        // screen reads its data there: the drones', the companions', the armor's, ...).
        private static T Opener<T>(GameObject root, string name, ScreenType screen) where T : OpenScreenOnClick
        {
            return Opened(Tapped<T>(root, name, "OnClick"), screen, true);
        }

        // The opener's screen, and whether it opens with an empty context.
        internal static T Opened<T>(T opener, ScreenType screen, bool emptyContext) where T : OpenScreenOnClick
        {
            opener.Screen = screen;
            typeof(OpenScreenOnClick).GetField("_initWithEmptyContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(opener, emptyContext);
            return opener;
        }

        // A button whose onClick calls the component's method.
        private static T Tapped<T>(GameObject root, string name, string method) where T : Component
        {
            GameObject go = StartObjects.Child(root, name, typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button));
            var component = go.AddComponent<T>();
            ConsoleParts.Click(go, component, method);
            return component;
        }
    }
}
