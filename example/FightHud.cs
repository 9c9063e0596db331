// The engine's part of the fight's HUD: its controls under the CoreGameplay scene's Hud canvas, made with the game's
// own classes and wired as the scene's event triggers call them.
using GamePlay;
using GamePlay.BattleHUD;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    internal static class FightHud
    {
        // The fire button in the movement container, whose fire input it is: a press fires the current weapon
        // until the release, through the player's controller; the button shows the weapon's ammo. The pause button. The PvP
        // score board.
        internal static void Create(GameObject battle)
        {
            var hud = battle.transform.Find("Hud").gameObject;
            var player = battle.GetComponent<PlayerController>();
            // The displays of the fight's values.
            FightHudDisplays.Create(hud);
            var container = FightScene.Add(StartObjects.Child(hud, "MovementContainer"), typeof(MovementContainer));
            var fire = StartObjects.Child(container.gameObject, "FireButton", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Animator));
            var button = (WeaponFireButton)FightScene.Add(fire, typeof(WeaponFireButton));
            StartObjects.Set(button, "_weaponIcons", Icons());
            FightScene.Fill(button);
            StartObjects.Set(container, "_fireInput", fire);
            var trigger = fire.AddComponent<EventTrigger>();
            Entry(trigger, EventTriggerType.PointerDown, button.OnFireDown, player.FireDown);
            Entry(trigger, EventTriggerType.PointerUp, button.OnFireUp, player.FireUp);
            // The pause button, shown once the fight starts, opens the pause screen, whose Exit leaves the fight.
            var pause = (PauseButtonController)FightScene.Add(StartObjects.Child(hud, "Pause"), typeof(PauseButtonController));
            pause.PauseButton = StartObjects.Child(pause.gameObject, "PauseButton", typeof(Image), typeof(Button));
            pause.PauseButton.SetActive(false);
            ConsoleParts.Click(pause.PauseButton, pause, "OnClick");
            pause.PauseScreen = StartObjects.Child(pause.gameObject, "PauseScreen", typeof(Animator));
            pause.PauseScreen.SetActive(false);
            var exit = StartObjects.Child(pause.PauseScreen, "Exit", typeof(Image), typeof(Button));
            StartObjects.Set(pause, "_exitButton", StartObjects.Child(exit, "Label", typeof(Text)).GetComponent<Text>());
            ConsoleParts.Click(exit, pause, "ExitFromMission");
            // Its sound and music checkboxes, whose animators show their states.
            foreach (string checkbox in new[] { "Sound", "Music" })
            {
                var toggle = StartObjects.Child(pause.PauseScreen, checkbox + "Checkbox", typeof(Image), typeof(Button), typeof(Animator));
                StartObjects.Set(pause, "_" + checkbox.ToLower() + "Checkbox", toggle.GetComponent<Animator>());
                ConsoleParts.Click(toggle, pause, "On" + checkbox + "Checkbox");
            }
            FightScene.Fill(pause);
            // The PvP score board (a PvP fight shows it): a row a Blue player with its points, which the result screen places
            // the players by.
            var scores = (Network.Client.Scores.PvpScoreView)FightScene.Add(StartObjects.Child(hud, "PvpScores", typeof(RectTransform)),
                typeof(Network.Client.Scores.PvpScoreView));
            var row = Screens.Prefab(typeof(Network.Client.Scores.PvpScoreItem));
            StartObjects.Set(FightScene.Add(row, typeof(PvpComboView)), "_itemsForHide", new System.Collections.Generic.List<GameObject>());
            FightPrepare.Filled(row);
            StartObjects.Set(scores, "_scoreItem", row.GetComponent<Network.Client.Scores.PvpScoreItem>());
            StartObjects.Set(scores, "_scoreItemsParent", scores.GetComponent<RectTransform>());
            FightHudControls.Create(battle);
        }

        // The weapons' icons asset (one blank icon) that the fire buttons and the fight log's rows show.
        internal static WeaponIcons Icons()
        {
            var icons = ScriptableObject.CreateInstance<WeaponIcons>();
            StartObjects.Deserialized(icons, 1);
            return icons;
        }

        // An event trigger's entry with the calls the editor saves on it.
        internal static void Entry(EventTrigger trigger, EventTriggerType type, params UnityAction[] calls)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            foreach (var call in calls)
            {
                entry.callback.AddListener(data => call());
            }
            trigger.triggers.Add(entry);
        }
    }
}
