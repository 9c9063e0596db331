// The engine's part of a local fight: the CoreGameplay scene's objects, made with the game's own classes, and the
// fight's art as blank placeholders registered where the fight loads them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.LegacyAnimator;
using GamePlay;
using GamePlay.Audio;
using GamePlay.BattleHUD;
using GamePlay.Bezier;
using GamePlay.GameOver;
using Network;
using Prototype.Rendering;
using UI.Screens.FightExit;
using UI.Screens.FightLoad;
using UnityEngine;

namespace Example
{
    public static class FightScene
    {
        // The CoreGameplay scene: the fight's managers, the player's circle and controls, and the screens the fight opens.
        public static void Create()
        {
            RegisterArt();

            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var battle = new GameObject("BattleManager");
            battle.SetActive(false);
            var battleManager = (BattleManager)Add(battle, typeof(BattleManager));
            battleManager.GUIRoot = StartObjects.Child(battle, "GUIRoot");
            battleManager.HpBarPrefab = Asset("HpBar", typeof(Animator), typeof(HpBar));
            battleManager.HpBarPrefab.GetComponent<HpBar>().AnimationPrevToCurrentValue = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            battleManager.EmojiPrefab = Asset("EmojiView", typeof(EmojiView)).GetComponent<EmojiView>();
            StartObjects.Set(battleManager, "_pvpTagsPrefab", Asset("PvpTags", typeof(Animator), typeof(PlayerNotification)));
            Add(battle, typeof(Connector));
            var grenadeAiming = Add(StartObjects.Child(battle, "GrenadeAiming"), typeof(GrenadeAiming));
            foreach (var helper in new[] { "_grenadeAimingHelperPrefab", "_psiWhirlpoolAimingHelperPrefab", "_psiBallAimingHelperPrefab" })
            {
                StartObjects.Set(grenadeAiming, helper, StartObjects.Prefab(helper));
            }
            StartObjects.Set(battleManager, "_grenadeAiming", grenadeAiming);
            var screens = (ScreenManager)Add(battle, typeof(ScreenManager));
            var hud = StartObjects.Child(battle, "Hud", typeof(Animator));
            StartObjects.Set(screens, "_hud", Add(hud, typeof(LegacyAnimator)));
            StartObjects.Set(screens, "_victorySoundFader", Fader(battle, "VictoryMusic"));
            StartObjects.Set(screens, "_defeatSoundFader", Fader(battle, "DefeatMusic"));
            var gameOver = (GameOverController)Add(battle, typeof(GameOverController));
            StartObjects.Set(gameOver, "_camera", camera.GetComponent<Camera>());
            StartObjects.Set(gameOver, "_gameOverCameraPrefab", Asset("GameOverCamera", typeof(GameOverCameraManager)).GetComponent<GameOverCameraManager>());
            foreach (var curve in new[] { "_positionCurve", "_fadeCurve", "_returnTimeScale" })
            {
                StartObjects.Set(gameOver, curve, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            }
            var pvpGameOver = Add(battle, typeof(PvpGameOverController));
            StartObjects.Set(pvpGameOver, "_fadeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            StartObjects.Set(gameOver, "_pvpGameOverController", pvpGameOver);
            var defeat = Add(battle, typeof(PveDefeatGameOverController));
            var moveCamera = Add(camera, typeof(MoveCameraToPoint));
            StartObjects.Set(moveCamera, "_camera", camera.GetComponent<Camera>());
            StartObjects.Set(defeat, "_moveCameraToPoint", moveCamera);
            StartObjects.Set(gameOver, "_pveDefeatGameOverController", defeat);
            ((PlayerController)Add(battle, typeof(PlayerController))).HudAnimator = hud.GetComponent<Animator>();
            FightHud.Create(battle);
            CameraRig.Create(battle);
            battle.SetActive(true);
            // The arena's light, which its scene holds (the scene's bundle is art, missing here): an online fight copies
            // it before it tells the fight server the arena is loaded, and the map's layers come later, spawned by it.
            MapLight(new GameObject("ShadowSource"));
            // The fight's statistics, which report an online fight's end to the game's server (statFight).
            Add(new GameObject("BattleFpsStat"), typeof(Tools.PerformanceStats.BattleFpsStat));
            // The first mission's frame rate, sent to the game's server (setDevice point_1_fps) after that mission.
            Add(new GameObject("FirstBattleFpsStat"), typeof(Tools.PerformanceStats.FirstBattleFpsStat));

            // The screens the fight opens: its splashes and the PvP result made here, the rest (game over, the rewards,
            // the popups) by their classes.
            var ui = new GameObject("UI");
            ui.SetActive(false);
            // The canvas's scaler, whose reference resolution sizes a screen's model view.
            ui.AddComponent<UnityEngine.UI.CanvasScaler>();
            var manager = ui.AddComponent<UIManager>();
            var settings = ScriptableObject.CreateInstance<global::UI.ScreenSettings>();
            settings.PreloadedScreens = new List<ScreenType>();
            settings.Screens = new List<UIManager.ScreenData>();
            // The splashes: the fight's, the defeat's and the exit's, whose load command takes the game back to Base.
            settings.Screens.Add(Screen(ScreenType.FightLoad, Splash(typeof(FightLoadScreen))));
            settings.Screens.Add(Screen(ScreenType.FightLoadBigImage, Splash(typeof(FightLoadScreenBigImage))));
            settings.Screens.Add(Screen(ScreenType.PveDefeatLoading, Splash(typeof(PveDefeatSplashScreen))));
            settings.Screens.Add(Screen(ScreenType.FightExit, Splash(typeof(FightExitScreen))));
            // A PvP fight's result (its screen type as the class names it), whose Next button takes the game back to Base.
            var pvpResult = Asset("PvpResultDetailsScreen", typeof(Canvas), typeof(global::UI.Screens.MissionRewardsPvP.PvpResultDetailsScreen));
            // Its rating bar's parts: the labels and the bar's widths.
            Fill(pvpResult.GetComponentInChildren<global::UI.Screens.MissionRewards.RatingProgressbar>(true));
            // Its rows, one a place (1-3): a player's item (its parts and the places' numbers) and the name's label.
            var result = pvpResult.GetComponent<global::UI.Screens.MissionRewardsPvP.PvpResultDetailsScreen>();
            StartObjects.Set(result, "_players", Enumerable.Range(1, 3).Select(place =>
            {
                var row = Add(StartObjects.Child(pvpResult, "Player" + place), typeof(global::UI.Screens.MissionRewardsPvP.PvpPlayerItem));
                FightPrepare.Filled(row.gameObject);
                StartObjects.Set(row, "_numbers", Enumerable.Range(1, 3).Select(number => StartObjects.Child(row.gameObject, "Number" + number, typeof(UnityEngine.UI.Image))
                    .GetComponent<UnityEngine.UI.Image>()).ToArray());
                return (global::UI.Screens.MissionRewardsPvP.PvpPlayerItem)row;
            }).ToArray());
            StartObjects.Set(result, "_playersNames", Enumerable.Range(1, 3).Select(place => StartObjects.Child(pvpResult, "Name" + place, typeof(UnityEngine.UI.Text))
                .GetComponent<UnityEngine.UI.Text>()).ToArray());
            ConsoleParts.Click(StartObjects.Child(pvpResult, "Next", typeof(UnityEngine.UI.Button)), pvpResult.GetComponent<global::UI.Screens.MissionRewardsPvP.PvpResultDetailsScreen>(), "OnNextClick");
            settings.Screens.Add(Screen(ScreenType.ApplicationPermissions, pvpResult));
            // A coop fight's result for its host and for its ally, which no class names: the terror's rewards, whose coop
            // panel shows the partner, and the coop victory, which shows the ally's reward (its terror type's bonusWinAlly);
            // their Next takes the game back to Base.
            settings.Screens.Add(Screen(ScreenType.CoopScreen, Screens.Prefab(typeof(global::UI.Screens.MissionRewards.TerrorRewardsScreen))));
            settings.Screens.Add(Screen(ScreenType.CoopScreenMember, Screens.Prefab(typeof(global::UI.Screens.CoopVictory.CoopVictoryScreen))));
            StartObjects.Set(manager, "_screenSettings", settings);
            Screens.Add(manager, true);
            ui.SetActive(true);

            CreatePlayerCircle();
        }

        // The player's circle: players stand on it facing its anchor.
        public static void CreatePlayerCircle()
        {
            var movement = (PlayerMovementManager)Add(new GameObject("PlayerMovementManager"), typeof(PlayerMovementManager));
            StartObjects.Set(movement, "_anchor", new GameObject("Anchor").transform);
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0f, 0f, -10f);
            StartObjects.Set(movement, "_target", target);
            StartObjects.Set(movement, "_angleRange", 30f);
            foreach (var side in new[] { "_leftSpline", "_rightSpline" })
            {
                var splines = new RunoutSplines();
                StartObjects.Set(splines, "_playerSpline", new GameObject("PlayerSpline").AddComponent<BezierSpline>());
                StartObjects.Set(splines, "_allySpline", new GameObject("AllySpline").AddComponent<BezierSpline>());
                StartObjects.Set(movement, side, splines);
            }
        }

        // The fight's art as the fight loads it from Resources: the units, the weapon, the map's logic and static layers
        // and the trajectory of the data's fights.
        public static void RegisterArt()
        {
            // The logic layer: the enemy comes out of map point 1 onto its neighbour 2, in front of the players.
            var logic = new GameObject("Logic");
            logic.SetActive(false);
            Add(logic, typeof(SpawnObject));
            EnemyPoints(logic);
            Store("Scenes/Arena_Main_World.prefab", logic);
            var @static = new GameObject("Static");
            Add(@static, typeof(SpawnObject));
            // The map's light, which the fight copies without shadows.
            MapLight(StartObjects.Child(@static, "ShadowSource"));
            Store("Scenes/Arena__World.prefab", @static);

            Prefab("Fx/Trajectory");
            Gun(Prefab("Weapons/Gun", typeof(Weapon)), (Bullet)Add(StartObjects.Prefab("Bullet"), typeof(Bullet)));
            // The units; online the clients' units are these too, which the server's state frames move (SmoothTransform).
            UnitAnimator(HitCollider(Prefab("Units/Hero", typeof(Animator), typeof(Unit), typeof(GamePlay.Sync.SmoothTransform))));
            UnitAnimator(HitCollider(Prefab("Units/Enemy", typeof(Animator), typeof(Unit), typeof(GamePlay.Sync.SmoothTransform))));
            // The psi sphere that a kill of a bot with psi potential leaves on the players' circle (psiSettings' spherePrefabPath).
            Prefab("Fx/PsiSphere", typeof(PsiSphere));
        }

        // The gun shoots from its muzzle, held at the chest, its bullet (a prefab with its speed, which the pool copies).
        internal static void Gun(GameObject gun, Bullet bullet)
        {
            var muzzle = StartObjects.Child(gun, "Muzzle");
            muzzle.transform.localPosition = new Vector3(0f, 1.4f, 0.5f);
            gun.GetComponent<Weapon>().FireBones = new[] { muzzle.transform };
            bullet._speed = 100f;
            StartObjects.Set(bullet, "_time", AnimationCurve.Linear(0f, 1f, 0.1f, 0f));
            gun.GetComponent<Weapon>().Bullet = bullet.gameObject;
        }

        // A unit's hit collider, its body from the feet to the head, which its Awake keeps on (the others it turns off), and
        // its chest's bone, where it is aimed at.
        internal static GameObject HitCollider(GameObject unit)
        {
            StartObjects.Child(unit, "Chest_M").transform.localPosition = new Vector3(0f, 1.3f, 0f);
            var body = StartObjects.Child(unit, "Body", typeof(CapsuleCollider)).GetComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.height = 2f;
            unit.GetComponent<Unit>().TriggersColliders = new Collider[] { body };
            return unit;
        }

        // A unit's animator: the death trigger its controller declares, and the death clip that the trigger starts, which
        // ends with its event to the unit ("Death", which the unit's player hears); the PvP start's bool, whose intro clip
        // ends with its event (PvpIntroEnded: the player leaves its intro state and the HUD is the fight's); the prepares'
        // triggers (a grenade's, a launcher's, a psi power's, whose spell the PsiPower int tells) and the throw's clip, which
        // the prepare's finish trigger starts, ends with GrenadeThrown, on which the unit's player completes the throw; a psi
        // ray's prepare goes on at the finish to the ray's own state (FightThrows). The unit's parts for throws and casts.
        internal static void UnitAnimator(GameObject unit)
        {
            var animator = unit.GetComponent<Animator>();
            animator.SetTrigger("Death");
            animator.ResetTrigger("Death");
            ClipEvent.Add(animator, "Death", "EventHandler").Argument = "Death";
            animator.SetBool("PVPStart", false);
            var intro = ClipEvent.Add(animator, null, "EventHandler");
            intro.StartedBy = new[] { "PVPStart" };
            intro.Argument = Unit.EVENT_END_PVP_INTRO;
            foreach (var trigger in new[] { "GrenadePrepare", "LauncherPrepare", "PsiPrepare", "PrepareFinish" })
            {
                animator.SetTrigger(trigger);
                animator.ResetTrigger(trigger);
            }
            animator.SetInteger("PsiPower", 0);
            FightThrows.Unit(unit);
            ClipEvent.Add(animator, "PrepareFinish", "EventHandler").Argument = "GrenadeThrown";
        }

        private static void MapLight(GameObject shadow)
        {
            shadow.AddComponent<Camera>();
            shadow.AddComponent<Light>();
            Add(shadow, typeof(ShadowSource));
        }

        // A prefab as the editor saves it, kept inactive (so not awake) until the pool wakes a copy.
        private static GameObject Prefab(string path, params Type[] components)
        {
            var prefab = new GameObject(path);
            prefab.SetActive(false);
            foreach (var type in components)
            {
                Add(prefab, type);
            }
            Resources.AddPlaceholder(path, prefab);
            return prefab;
        }

        // A splash screen with the engine's part of its animator, its parts blank children.
        internal static GameObject Splash(Type screen)
        {
            var prefab = StartObjects.Prefab(screen.Name, typeof(Canvas), typeof(CanvasGroup), typeof(Animator), typeof(MecanimEventBroadcaster), typeof(SplashAnimation));
            var splashScreen = Add(prefab, screen);
            var animator = screen.GetField("_animator", BindingFlags.Instance | BindingFlags.NonPublic);
            if (animator != null)
            {
                animator.SetValue(splashScreen, prefab.GetComponent<Animator>());
            }
            FightPrepare.Filled(prefab);
            return prefab;
        }

        private static UIManager.ScreenData Screen(ScreenType type, GameObject prefab)
        {
            return new UIManager.ScreenData { ScreenType = type, ScreenElements = new[] { new UIManager.ScreenElementData(prefab) } };
        }

        // A prefab that a scene object's field points at, its parts blank children.
        private static GameObject Asset(string name, params Type[] components)
        {
            var prefab = StartObjects.Prefab(name);
            foreach (var type in components)
            {
                Fill(Add(prefab, type));
            }
            return prefab;
        }

        // The parts a component's serialized fields point at (objects, components), as blank children.
        internal static void Fill(Component component)
        {
            for (var t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly
                        || (field.GetValue(component) as UnityEngine.Object) != null)
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, StartObjects.Child(component.gameObject, field.Name));
                    }
                    else if (field.FieldType == typeof(UnityEngine.UI.Button)
                        && Array.Exists(t.GetCustomAttributes(typeof(RequireComponent), true), require => ((RequireComponent)require).m_Type0 == field.FieldType))
                    {
                        // A button its class requires is the object's own (the profile button's).
                        field.SetValue(component, component.GetComponent<UnityEngine.UI.Button>());
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        GameObject child = StartObjects.Child(component.gameObject, field.Name);
                        field.SetValue(component, field.FieldType == typeof(Transform) ? child.transform : Add(child, field.FieldType));
                    }
                }
            }
        }

        // A prefab that is instantiated as it is, not through the pool, is stored active.
        private static void Store(string path, GameObject prefab)
        {
            prefab.SetActive(true);
            Resources.AddPlaceholder(path, prefab);
        }

        // A component as the engine's serializer loads it.
        internal static Component Add(GameObject gameObject, Type type)
        {
            var component = gameObject.AddComponent(type);
            StartObjects.Deserialized(component, 3);
            return component;
        }

        private static Component Fader(GameObject parent, string name)
        {
            var music = StartObjects.Child(parent, name);
            var fader = Add(music, typeof(SoundFader));
            StartObjects.Set(fader, "_audioSource", music.AddComponent<AudioSource>());
            return fader;
        }

        // A logic layer's map points: the enemy's spawn point and the point it walks to.
        internal static void EnemyPoints(GameObject logic)
        {
            var spawn = MapPoint(logic, 1, new Vector3(0f, 0f, 12f));
            spawn.SpawnPoint = true;
            StartObjects.Set(spawn, "_botsList", new List<string> { "Enemy" });
            spawn.Neighbors.Add(MapPoint(logic, 2, new Vector3(0f, 0f, 10f)));
        }

        private static MapPoint MapPoint(GameObject root, int id, Vector3 position)
        {
            var point = (MapPoint)Add(StartObjects.Child(root, "Point" + id), typeof(MapPoint));
            point.transform.position = position;
            point.Id = id;
            return point;
        }
    }
}
