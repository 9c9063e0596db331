// The engine's part of the fight HUD's other controls under the CoreGameplay scene's Hud: the movement stick, the second
// weapon's button, the consumables' slots, the player's health bar with its first-aid kits, the psi power's button and the
// stickers' chat, made with the game's own classes and wired as the scene's buttons and event triggers call them.
using System;
using System.Linq;
using GamePlay;
using GamePlay.BattleHUD;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    internal static class FightHudControls
    {
        internal static void Create(GameObject battle)
        {
            var hud = battle.transform.Find("Hud").gameObject;
            var player = battle.GetComponent<PlayerController>();

            // The movement stick on its canvas (the screen's size): it takes the finger's down, drag and up itself, and the
            // finger's side of its middle runs the player left or right (its pivot is its left edge, as its code measures).
            var canvas = StartObjects.Child(hud, "StickCanvas", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            var stick = StartObjects.Child(canvas, "MovementStick", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
            ((RectTransform)stick.transform).pivot = new Vector2(0f, 0.5f);
            ((RectTransform)stick.transform).sizeDelta = new Vector2(300f, 150f);
            var knob = StartObjects.Child(stick, "Stick", typeof(RectTransform), typeof(Image));
            ((RectTransform)knob.transform).sizeDelta = new Vector2(80f, 80f);
            StartObjects.Set(FightScene.Add(stick, typeof(MovementStickController)), "_stick", knob.transform);

            // The second weapon's button in the movement container: its tap changes the weapon (with a sniper rifle there,
            // the tap is its shot), its trigger fires the second weapon while held.
            var container = hud.transform.Find("MovementContainer").gameObject;
            var second = StartObjects.Child(container, "SecondFireButton", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Animator), typeof(Button));
            var button = (WeaponFireButton)FightScene.Add(second, typeof(WeaponFireButton));
            StartObjects.Set(button, "_weaponIcons", FightHud.Icons());
            StartObjects.Set(button, "_type", WeaponFireButton.TypeE.SecondWeapon);
            FightScene.Fill(button);
            ConsoleParts.Click(second, button, "OnClick");
            var trigger = second.AddComponent<EventTrigger>();
            FightHud.Entry(trigger, EventTriggerType.PointerDown, button.OnFireDown, player.SecondFireDown);
            FightHud.Entry(trigger, EventTriggerType.PointerUp, button.OnFireUp, player.SecondFireUp);

            // The consumables' three slots (grenade, launcher, stasis; an empty slot first): a slot takes its touch itself.
            var list = StartObjects.Child(hud, "ConsumableList", typeof(RectTransform), typeof(Animator));
            var views = Enumerable.Range(1, 3).Select(slot =>
            {
                var item = StartObjects.Child(list, "ConsumableItem" + slot, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
                var view = FightScene.Add(item, typeof(ConsumableItemView));
                StartObjects.Set(view, "_image", StartObjects.Child(item, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                StartObjects.Set(view, "_value", StartObjects.Child(item, "Value", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                return (ConsumableItemView)view;
            }).ToList();
            StartObjects.Set(FightScene.Add(list, typeof(ConsumableListView)), "_itemViews", views);

            // The player's health bar, with its first-aid kits (a kit's button uses it).
            var bar = StartObjects.Child(hud, "PlayerHealthBar", typeof(RectTransform));
            var medkits = FightScene.Add(bar, typeof(global::UI.ContainerManager));
            StartObjects.Set(medkits, "_container", StartObjects.Child(bar, "Medkits", typeof(RectTransform)));
            var medkit = StartObjects.Prefab("Medkit", typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button));
            var medkitView = FightScene.Add(medkit, typeof(MedkitItemView));
            StartObjects.Set(medkitView, "_image", StartObjects.Child(medkit, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            StartObjects.Set(medkitView, "_value", StartObjects.Child(medkit, "Value", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            ConsoleParts.Click(medkit, medkitView, "OnClick");
            StartObjects.Set(medkits, "_itemPrefab", medkit);
            var health = (PlayerHealthBar)FightScene.Add(bar, typeof(PlayerHealthBar));
            var area = StartObjects.Child(bar, "HpArea", typeof(RectTransform));
            StartObjects.Set(health, "_hpArea", area);
            var mask = StartObjects.Child(area, "BarMask", typeof(RectTransform));
            StartObjects.Set(health, "_barMask", mask.transform);
            StartObjects.Set(health, "_barImge", StartObjects.Child(mask, "BarImage", typeof(RectTransform), typeof(Image)).transform);
            health.BackgroundRect = (RectTransform)StartObjects.Child(bar, "Background", typeof(RectTransform)).transform;
            health.MedkitLine = (RectTransform)StartObjects.Child(bar, "MedkitLine", typeof(RectTransform)).transform;
            health.HealthText = StartObjects.Child(bar, "HealthText", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            health.PortionLostPrefab = Portion("HealthPortionLost");
            health.PortionAddPrefab = Portion("HealthPortionAdd");

            // The consumables' panel with the psi power's button (shown once the fight tells its psi power), whose tap uses it.
            var panel = StartObjects.Child(hud, "ConsumablePanel", typeof(RectTransform));
            var psi = StartObjects.Child(panel, "PsiPowerButton", typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button));
            var psiButton = (PsiPowerButton)FightScene.Add(psi, typeof(PsiPowerButton));
            psiButton.Type = ConsumableType.PsiPower;
            StartObjects.Set(psiButton, "_countLabel", StartObjects.Child(psi, "Count", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            FightScene.Fill(psiButton);
            ConsoleParts.Click(psi, psiButton, "Click");
            FightScene.Add(panel, typeof(ConsumablePanel));

            // The stickers' chat: its button opens the list, a sticker's button sends it; the sticker over the player
            // (BattleManager's EmojiView) and the units' HP bars show the same stickers.
            var stickers = ScriptableObject.CreateInstance<ChatStickers>();
            stickers.Icons = Enum.GetValues(typeof(ChatStickers.TypeE)).Cast<ChatStickers.TypeE>().Select(type =>
                new ChatStickers.StickerIcon { Type = type, Image = Screens.BlankSprite(), AudioClips = new AudioClip[0], PhraseId = "" }).ToArray();
            var chat = StartObjects.Child(hud, "BattleChat", typeof(RectTransform), typeof(Animator));
            var smiles = StartObjects.Child(chat, "Stickers", typeof(RectTransform));
            var smilesContainer = FightScene.Add(smiles, typeof(global::UI.ContainerManager));
            StartObjects.Set(smilesContainer, "_container", smiles);
            StartObjects.Set(smilesContainer, "_itemPrefab", StartObjects.Prefab("Sticker", typeof(RectTransform), typeof(Image), typeof(Button)));
            var chatController = FightScene.Add(chat, typeof(BattleChatController));
            StartObjects.Set(chatController, "_smilesContainer", smilesContainer);
            StartObjects.Set(chatController, "_stickers", stickers);
            StartObjects.Set(chatController, "_animator", chat.GetComponent<Animator>());
            ConsoleParts.Click(StartObjects.Child(chat, "ChatButton", typeof(RectTransform), typeof(Image), typeof(Button)), chatController, "OnChatButtonTouch");
            var battleManager = battle.GetComponent<BattleManager>();
            StartObjects.Set(battleManager.EmojiPrefab, "_stickers", stickers);
            battleManager.EmojiPrefab.gameObject.AddComponent<Animator>();
            StartObjects.Set(battleManager.HpBarPrefab.GetComponent<HpBar>(), "_stickers", stickers);
        }

        // A piece of the health bar that a hit takes off or a kit adds, its middle sized to the health.
        private static GameObject Portion(string name)
        {
            var portion = StartObjects.Prefab(name, typeof(RectTransform));
            FightScene.Add(portion, typeof(HealthPortionLost));
            portion.GetComponent<HealthPortionLost>().Middle = (RectTransform)StartObjects.Child(portion, "Middle", typeof(RectTransform)).transform;
            return portion;
        }
    }
}
