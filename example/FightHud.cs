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
        // until the release, through the player's controller; the button shows the weapon's ammo.
        internal static void Create(GameObject battle)
        {
            var hud = battle.transform.Find("Hud").gameObject;
            var player = battle.GetComponent<PlayerController>();
            var container = FightScene.Add(StartObjects.Child(hud, "MovementContainer"), typeof(MovementContainer));
            var fire = StartObjects.Child(container.gameObject, "FireButton", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Animator));
            var button = (WeaponFireButton)FightScene.Add(fire, typeof(WeaponFireButton));
            var icons = ScriptableObject.CreateInstance<WeaponIcons>();
            StartObjects.Deserialized(icons, 1);
            StartObjects.Set(button, "_weaponIcons", icons);
            FightScene.Fill(button);
            StartObjects.Set(container, "_fireInput", fire);
            var trigger = fire.AddComponent<EventTrigger>();
            Entry(trigger, EventTriggerType.PointerDown, button.OnFireDown, player.FireDown);
            Entry(trigger, EventTriggerType.PointerUp, button.OnFireUp, player.FireUp);
        }

        // An event trigger's entry with the calls the editor saves on it.
        private static void Entry(EventTrigger trigger, EventTriggerType type, params UnityAction[] calls)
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
