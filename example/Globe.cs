// The engine's part of the globe: Base's GlobeUI object (the globe, its cameras and its point prefabs) and the parts of
// the globe screen its code reads, made with the game's own classes. Each point prefab carries the collider a tap's
// ray hits.
using System;
using System.Collections.Generic;
using System.Reflection;
using UI.Screens.BaseMission;
using UI.Screens.Globe;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    internal static class Globe
    {
        // The globe, which the globe screen shows: a point prefab per point kind (a terror's by its complexity, a mine's
        // by its resource), the globe's cameras, animators, drones and helicopter radius.
        internal static void Create()
        {
            StartObjects.Create<GlobeUIController>("GlobeUI", globe =>
            {
                var points = new List<GlobeUIController.PointItem>();
                foreach (ServerData.GlobePoints.TypeE type in Enum.GetValues(typeof(ServerData.GlobePoints.TypeE)))
                {
                    points.Add(new GlobeUIController.PointItem { Type = type, PointPrefab = Point("GlobePoint_" + type) });
                }
                StartObjects.Set(globe, "_pointItems", points.ToArray());
                var terrors = new List<GlobeUIController.TerrorPointItem>();
                for (int level = 1; level <= 3; level++)
                {
                    terrors.Add(new GlobeUIController.TerrorPointItem { TerrorLevel = level, PointPrefab = Point("GlobePoint_terror" + level, typeof(TerrorPoint)) });
                }
                StartObjects.Set(globe, "_terrorPointItems", terrors.ToArray());
                var mine = new MinePointPrefab();
                GameObject minePoint = Point("GlobePoint_mine1", typeof(GlobeMinePoint));
                StartObjects.Set(minePoint.GetComponent<GlobeMinePoint>(), "_animator", minePoint.GetComponent<Animator>());
                GameObject bar = StartObjects.Child(minePoint, "RoundBar", typeof(MeshRenderer));
                bar.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
                StartObjects.Set(minePoint.GetComponent<GlobeMinePoint>(), "_roundBar", bar.GetComponent<MeshRenderer>());
                StartObjects.Set(mine, "prefab", minePoint);
                StartObjects.Set(mine, "resourceCode", 1);
                StartObjects.Set(globe, "_minePointPrefabs", new List<MinePointPrefab> { mine });
                StartObjects.Set(globe, "_stashPoint", Point("_stashPoint"));
                StartObjects.Set(globe, "_enemyBasePoint", Point("_enemyBasePoint", typeof(GlobeEnemyBasePoint)));
                StartObjects.Set(globe, "_inactivePoint", Point("_inactivePoint"));
                StartObjects.Set(globe, "_root", StartObjects.Child(globe.gameObject, "Root"));
                StartObjects.Set(globe, "_globe", StartObjects.Child(globe.gameObject, "Globe"));
                StartObjects.Set(globe, "_orangeGlobe", StartObjects.Child(globe.gameObject, "OrangeGlobe"));
                StartObjects.Set(globe, "_camera", StartObjects.Child(globe.gameObject, "GlobeCamera", typeof(Camera)).GetComponent<Camera>());
                StartObjects.Set(globe, "_mainCamera", new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>());
                StartObjects.Set(globe, "_targetAnimator", StartObjects.Child(globe.gameObject, "Target", typeof(Animator)).GetComponent<Animator>());
                StartObjects.Set(globe, "_ringsAnimator", StartObjects.Child(globe.gameObject, "Rings", typeof(Animator)).GetComponent<Animator>());
                GameObject drones = StartObjects.Child(globe.gameObject, "Drones");
                var dronesController = drones.AddComponent<FlyingDronesController>();
                StartObjects.Set(dronesController, "_flyingDrone", StartObjects.Prefab("FlyingDrone", typeof(FlyingDrone)).GetComponent<FlyingDrone>());
                var paths = StartObjects.Child(drones, "Paths").AddComponent<DronePathsContainer>();
                StartObjects.Set(paths, "_dronePathLineRenderer", StartObjects.Prefab("DronePath", typeof(LineRenderer)).GetComponent<LineRenderer>());
                StartObjects.Set(paths, "_pathHeight", new AnimationCurve());
                StartObjects.Set(dronesController, "_pathsContainer", paths);
                StartObjects.Set(globe, "_flyingDronesController", dronesController);
                GameObject radius = StartObjects.Child(globe.gameObject, "HelicopterRadius");
                StartObjects.Set(radius.AddComponent<HelicopterRadiusEffect>(), "_effectRenderer", radius.AddComponent<MeshRenderer>());
                radius.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
                StartObjects.Set(globe, "_helicopterRadius", radius.GetComponent<HelicopterRadiusEffect>());
                globe.gameObject.AddComponent<global::UI.GlobeRefresher>();
            });
            AssaultView();
        }

        // The terror assault's scene, which its screen shows: the view with its camera, the enemies' leader (its
        // capsule model, which the globe's selection of a terror point preloads) and the cut scene with the player's
        // placeholder; the cut scene's clip and the leader's last clip end with their animation events.
        private static void AssaultView()
        {
            GameObject capsule = StartObjects.Prefab("Units/EnemyCapsule", typeof(Animator), typeof(ClipEvent));
            capsule.GetComponent<ClipEvent>().StartedBy = new[] { "Death", "Attack" };
            capsule.GetComponent<ClipEvent>().Message = "EventHandler";
            capsule.GetComponent<ClipEvent>().Argument = "TerrorAssaultBotSceneFinished";
            Resources.AddPlaceholder("Units/EnemyCapsule", capsule);
            StartObjects.Create<global::UI.Screens.FightPrepare.Assault.TerrorAssaultView>("TerrorAssaultView", view =>
            {
                // The transition view's own fields.
                Type transition = typeof(global::UI.Screens.FightPrepare.Transition.TransitionView);
                transition.GetField("_backgroundLoader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view,
                    StartObjects.Child(view.gameObject, "Background", typeof(global::UI.Screens.FightPrepare.BackgroundLoader))
                    .GetComponent<global::UI.Screens.FightPrepare.BackgroundLoader>());
                GameObject leader = StartObjects.Child(view.gameObject, "Leader", typeof(global::UI.Screens.FightPrepare.Transition.TransitionBotModelLoader));
                StartObjects.Set(leader.GetComponent<global::UI.Screens.FightPrepare.Transition.TransitionBotModelLoader>(), "_modelPlaceholder",
                    StartObjects.Child(leader, "Placeholder").transform);
                StartObjects.Set(view, "_leaderBot", leader.GetComponent<global::UI.Screens.FightPrepare.Transition.TransitionBotModelLoader>());
                var preloader = view.gameObject.AddComponent<global::UI.Screens.FightPrepare.Assault.TerrorAssaultBotsPreloader>();
                StartObjects.Set(preloader, "_leaderLoader", leader.GetComponent<global::UI.Screens.FightPrepare.Transition.TransitionBotModelLoader>());
                GameObject camera = StartObjects.Child(view.gameObject, "Camera", typeof(Camera), typeof(Animator));
                transition.GetField("_camera", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, camera.GetComponent<Camera>());
                StartObjects.Set(view, "_cameraAnimator", camera.GetComponent<Animator>());
                GameObject cutScene = StartObjects.Child(view.gameObject, "CutScene", typeof(Animator), typeof(global::UI.Screens.FightPrepare.Assault.TerrorAssaultCutSceneController), typeof(ClipEvent));
                cutScene.GetComponent<Animator>().enabled = false;
                cutScene.GetComponent<ClipEvent>().Message = "OnAnimationFinish";
                var controller = cutScene.GetComponent<global::UI.Screens.FightPrepare.Assault.TerrorAssaultCutSceneController>();
                StartObjects.Set(controller, "_animator", cutScene.GetComponent<Animator>());
                GameObject player = StartObjects.Child(cutScene, "PlayerPlaceholder");
                StartObjects.Child(player, "Player", typeof(Animator));
                StartObjects.Set(controller, "_blakePlaceholder", player);
                StartObjects.Set(view, "_cutSceneController", controller);
                StartObjects.Set(view, "_emissionStarter", StartObjects.Child(view.gameObject, "Emission", typeof(global::UI.Screens.FightPrepare.Assault.TerrorAssaultEmissionStarter))
                    .GetComponent<global::UI.Screens.FightPrepare.Assault.TerrorAssaultEmissionStarter>());
            });
        }

        // The globe screen's parts: its close button (onClick OnBack), the fight button that follows the selected point
        // (onClick OnFight) and the touch area over the globe's image (GlobeTouch: pointer down and up call OnTouch).
        internal static void Screen(GameObject prefab)
        {
            var screen = prefab.GetComponent<GlobeScreen>();
            GameObject close = StartObjects.Child(prefab, "Close", typeof(Button));
            ConsoleParts.Click(close, screen, "OnBack");
            StartObjects.Set(screen, "_closeButton", close);
            GameObject fight = StartObjects.Child(prefab, "FightButton", typeof(RectTransform), typeof(Image), typeof(Button));
            StartObjects.Set(fight.AddComponent<FightButtonController>(), "_label", StartObjects.Child(fight, "Label", typeof(Text)).GetComponent<Text>());
            ConsoleParts.Click(fight, fight.GetComponent<FightButtonController>(), "OnFight");
            StartObjects.Child(prefab, "GlobeTouch", typeof(RectTransform), typeof(Image), typeof(EventTrigger), typeof(GlobeTouch));
        }

        // A point's prefab: its animator, its GlobePoint and the collider that a tap's ray hits; a copy is named after
        // its point.
        private static GameObject Point(string name, params Type[] components)
        {
            GameObject prefab = StartObjects.Prefab(name, typeof(Animator), typeof(GlobePoint), typeof(SphereCollider), typeof(GlobePointName));
            foreach (Type component in components)
            {
                prefab.AddComponent(component);
            }
            return prefab;
        }
    }

    // The name a user taps a globe point by: its point's name in the data ("Arena"); the copies of a prefab are all
    // named "<prefab>(Clone)".
    internal class GlobePointName : MonoBehaviour
    {
        private void Start()
        {
            name = GetComponent<GlobePoint>().Data.Name;
        }
    }

    // The editor's persistent calls of the event trigger over the globe's image: a touch on the globe, down and up.
    internal class GlobeTouch : MonoBehaviour
    {
        private void Awake()
        {
            var screen = GetComponentInParent<GlobeScreen>();
            foreach (var touch in new[] { EventTriggerType.PointerDown, EventTriggerType.PointerUp })
            {
                var entry = new EventTrigger.Entry { eventID = touch };
                entry.callback.AddListener(data => screen.OnTouch(touch == EventTriggerType.PointerDown));
                GetComponent<EventTrigger>().triggers.Add(entry);
            }
        }
    }
}
