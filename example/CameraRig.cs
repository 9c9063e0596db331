// The engine's part of the CoreGameplay scene's camera rig: the TopDownCameraManagerContainer with its
// TopDownCameraManager (the player's aiming, PlayerAimingManager with its TargetManager, and the camera's controllers
// on it), the battle's settings assets that the aiming reads, and the Hud's HudCanvasController.
using GamePlay;
using GamePlay.BattleHUD;
using UnityEngine;

namespace Example
{
    internal static class CameraRig
    {
        internal static void Create(GameObject battle)
        {
            var battleManager = battle.GetComponent<BattleManager>();
            // The battle's settings: the assault rifle's target label (shown on the Hud) and laser, and its capture angle.
            var settings = ScriptableObject.CreateInstance<BattleSettings>();
            StartObjects.Deserialized(settings, 2);
            var rifle = settings.AssaultRifleSettings;
            rifle.TargetLabelPrefab = StartObjects.Prefab("TargetLabel", typeof(RectTransform), typeof(Animator));
            rifle.TargetLaserPrefab = StartObjects.Prefab("TargetLaser");
            FightScene.Fill(FightScene.Add(rifle.TargetLaserPrefab, typeof(AimingLaser)));
            rifle.TargetLaserCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            rifle.TargetCaptureAngle = 10f;
            StartObjects.Set(battleManager, "_battleSettings", settings);
            var sniper = ScriptableObject.CreateInstance<SniperAimMagnetSettings>();
            StartObjects.Deserialized(sniper, 2);
            StartObjects.Set(battleManager, "_sniperAimMagnetSettings", sniper);

            // The Hud's controller (on the Hud, beside its animator): the buttons' animator and the container that the
            // target label goes in.
            var hud = battle.transform.Find("Hud").gameObject;
            FightScene.Fill(FightScene.Add(hud, typeof(HudCanvasController)));
            // The Hud is the screen's overlay canvas, at its middle: a drag on it is a finger on the screen, which aims.
            hud.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

            // The rig at the player circle's anchor: the manager behind it at the scene's distance, the camera's holder
            // above the player, looking ahead over the arena.
            var container = new GameObject("TopDownCameraManagerContainer");
            FightScene.Add(container, typeof(TopDownCameraManagerContainer));
            var rig = StartObjects.Child(container, "TopDownCameraManager");
            rig.SetActive(false);
            rig.transform.localPosition = new Vector3(0f, 0f, -13f);
            var holder = StartObjects.Child(rig, "CameraHolder");
            holder.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            holder.transform.localRotation = Quaternion.Euler(5f, 0f, 0f);
            // The player's aiming (its Start adds its TargetManager), which the manager's Start then fetches and keeps off
            // until the Hud shows; that Start adds the shaking and stun controllers.
            StartObjects.Set(FightScene.Add(rig, typeof(GamePlay.Aiming.PlayerAimingManager)), "_verticalVelocity", 30f);
            StartObjects.Set(FightScene.Add(rig, typeof(TopDownCameraManager)), "_cameraHolder", holder.transform);
            // The intro's camera: over the player's shoulder, blended to the holder as the fight starts; a PvP intro's
            // animated camera, whose clip ends with its arrival.
            var intro = FightScene.Add(rig, typeof(IntroCameraController));
            StartObjects.Set(intro, "_ownerOffset", new Vector3(0f, 2.5f, -3f));
            StartObjects.Set(intro, "_lerpTime", 1f);
            StartObjects.Set(intro, "_playerRotationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var dummy = StartObjects.Prefab("AnimatedCameraDummy", typeof(Animator));
            FightScene.Fill(FightScene.Add(dummy, typeof(AnimatedCameraDummy)));
            ClipEvent.Add(dummy.GetComponent<Animator>(), "Start", "EventHandler").Argument = "CameraArrived";
            StartObjects.Set(FightScene.Add(rig, typeof(PvpIntroCameraController)), "_animatedCameraDummy", dummy.GetComponent<AnimatedCameraDummy>());
            rig.SetActive(true);
        }
    }
}
