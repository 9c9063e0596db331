// The engine's part of the fight HUD's displays: the parts under the CoreGameplay scene's Hud that show the fight's
// values from the events the game sends, made with the game's own classes and the fields their code reads.
using GamePlay;
using GamePlay.BattleHUD;
using GamePlay.BattleHUD.Damage;
using GamePlay.BattleHUD.TargetLock;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal static class FightHudDisplays
    {
        internal static void Create(GameObject hud)
        {
            // The current weapon's ammo bar: its image's fill is the ammo over the clip, or the reload's progress.
            FightScene.Add(StartObjects.Child(hud, "AmmoCounter", typeof(RectTransform), typeof(Image)), typeof(AmmoCounter));

            // The aim: the crosshair (its animator pulses on the player's shots and hits, its size is the weapon's scatter
            // at the aimed point), the shotgun's square and the others' cross, the sniper scope's holder, on the HUD's canvas.
            var aim = (Aim)FightScene.Add(StartObjects.Child(hud, "Aim", typeof(RectTransform), typeof(Canvas)), typeof(Aim));
            aim.Canvas = aim.GetComponent<Canvas>();
            aim.Crosshair = StartObjects.Child(aim.gameObject, "Crosshair", typeof(RectTransform), typeof(Animator));
            StartObjects.Set(FightScene.Add(aim.Crosshair, typeof(Crosshair)), "_hitEffectOutTime", AnimationCurve.Linear(0f, 1f, 0.3f, 0f));
            aim.CrosshairAnimator = aim.Crosshair.GetComponent<Animator>();
            aim.CrosshairSquare = StartObjects.Child(aim.Crosshair, "Square", typeof(RectTransform), typeof(Image));
            aim.CrosshairCross = StartObjects.Child(aim.Crosshair, "Cross", typeof(RectTransform), typeof(Image));
            aim.SniperScopeContainer = StartObjects.Child(aim.gameObject, "SniperScope", typeof(RectTransform));
            StartObjects.Set(aim, "_paintObjects", new[] { aim.CrosshairCross.GetComponent<Image>(), aim.CrosshairSquare.GetComponent<Image>() });

            // The damage labels over the hit units (the console's damage labels toggle shows them): the player's and the
            // others', each a label with its text, its animator (whose clip ends with DamageLabelExpired, which hides it)
            // and its scale by the camera's view, under its canvas.
            var damage = FightScene.Add(StartObjects.Child(hud, "Damage", typeof(RectTransform), typeof(Canvas)), typeof(DamageController));
            StartObjects.Set(damage, "_playerDamageLabelPrefab", DamageLabel("PlayerDamageLabel"));
            StartObjects.Set(damage, "_allyDamageLabelPrefab", DamageLabel("AllyDamageLabel"));
            StartObjects.Set(damage, "_guiRootTransform", StartObjects.Child(damage.gameObject, "Labels", typeof(RectTransform)).transform);

            // The kills' log: a row a kill, with the killer's and the victim's names and the weapon's icon; the row's clip
            // ends with NotificationFinished, on which the log takes it off.
            var log = FightScene.Add(StartObjects.Child(hud, "FightLog", typeof(RectTransform)), typeof(FightLog));
            var row = StartObjects.Prefab("FightLogItem", typeof(RectTransform), typeof(Animator), typeof(MecanimEventBroadcaster));
            ClipEvent.Add(row.GetComponent<Animator>(), null, "EventHandler").Argument = "NotificationFinished";
            FightScene.Fill(FightScene.Add(row, typeof(FightLogItem)));
            StartObjects.Set(row.GetComponent<FightLogItem>(), "_icons", FightHud.Icons());
            StartObjects.Set(log, "_notificationPrefab", row);

            // The fight's progress: the enemies' health bar and the count of the living ones (a PvP fight's time), and the
            // PvP timer's last seconds.
            var progress = (FightProgressView)FightScene.Add(StartObjects.Child(hud, "FightProgress", typeof(RectTransform)), typeof(FightProgressView));
            FightPrepare.Filled(progress.gameObject);
            progress.WarningTimer.TimerContainer.SetActive(false);

            // The monster and final waves' labels and their countdown, its ring a mesh image with its own material.
            var waves = FightScene.Add(StartObjects.Child(hud, "WaveInfo", typeof(RectTransform)), typeof(WaveInfoController));
            FightPrepare.Filled(waves.gameObject);
            var ring = waves.GetComponentInChildren<UIMesh>(true);
            ring.material = new Material(ring.material);
            waves.GetComponentInChildren<FinalWaveCountdownTimer>(true).GetComponentInChildren<Text>(true).text = string.Empty;
            waves.transform.Find("_labelsContainer").gameObject.SetActive(false);

            // The movement stamina's gauge: its animator's value and charging.
            FightScene.Add(StartObjects.Child(hud, "MovementStamina", typeof(RectTransform), typeof(Animator)), typeof(MovementStaminaView));

            // The target lock's marker over the locked unit, and the launcher's aim, hidden until it aims.
            var locker = FightScene.Add(StartObjects.Child(hud, "Locker", typeof(RectTransform)), typeof(LockerContoller));
            FightScene.Fill(locker);
            FightScene.Add(StartObjects.Child(locker.gameObject, "LockerView", typeof(RectTransform), typeof(Animator)), typeof(LockerView));
        }

        private static GameObject DamageLabel(string name)
        {
            var prefab = StartObjects.Prefab(name, typeof(RectTransform), typeof(Animator), typeof(MecanimEventBroadcaster));
            ClipEvent.Add(prefab.GetComponent<Animator>(), null, "EventHandler").Argument = "DamageLabelExpired";
            FightScene.Add(prefab, typeof(FovScale));
            var label = (global::DamageLabel)FightScene.Add(prefab, typeof(global::DamageLabel));
            label.Label = StartObjects.Child(prefab, "Label", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            label.DamageColor = Color.white;
            label.CriticalDamageColor = Color.red;
            label.HealingColor = Color.green;
            return prefab;
        }
    }
}
