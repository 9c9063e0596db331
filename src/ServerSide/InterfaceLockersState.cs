/*
 * Tracks which interface elements are unlocked as a bit mask kept as a decimal string under
 * INTERFACE_LOCKERS_KEY in a key-value dictionary. IsItemUnlocked reads the mask on each call.
 * SetLockState sets or clears one bit, sends the new mask through SetValueCommand and broadcasts
 * EVENT_STATE_CHENGED with the item and its new state.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using UI;

namespace ServerSide
{
    public class InterfaceLockersState
    {
        public const string EVENT_STATE_CHENGED = "InterfaceLockersState.EventStateChenged";
        public const string INTERFACE_LOCKERS_KEY = "INTERFACE_LOCKERS";
        
        private Dictionary<string, string> _keyValue;

        /// <summary>
        /// Each item is one bit, so items combine by OR; HQButton is 1 &lt;&lt; 7 = 128.
        /// </summary>
        [Flags]
        public enum UnlockableItems
        {
            None              = 0,
            Arrows            = 1 << 0,
            CenterButton      = 1 << 1,
            ConsumablePanel   = 1 << 2,
            CoopShop          = 1 << 3,
            GetHelicopter     = 1 << 4,
            GlobeMine         = 1 << 5,
            GorgonaTask       = 1 << 6,
            HQButton          = 1 << 7,
            HangarButton      = 1 << 8,
            LabButton         = 1 << 9,
            MissileButton     = 1 << 10,
            PauseButton       = 1 << 11,
            Production        = 1 << 12,
            TechnologyTab     = 1 << 13,
            VeronicaTask      = 1 << 14,
            WeaponPanel       = 1 << 15,
            WeaponSelectTab   = 1 << 16,
            WorkshopButton    = 1 << 17,
            GlobeDaily        = 1 << 18,
            PsiCamera         = 1 << 19,
            Mail              = 1 << 20,
            Medkit            = 1 << 21,
            Offers            = 1 << 22,
            Gladko            = 1 << 23,
            Pvp               = 1 << 24,
            KnowledgeDatabase = 1 << 25,
            WeaponPanelPrim   = 1 << 26,
            SecondWeaponButton = 1 << 28,
            // The value a locker holds when only its old string identifier was set.
            Undefined         = 0
        }

        public InterfaceLockersState(Dictionary<string, string> keyValue)
        {
            _keyValue = keyValue;
        }

        public bool IsItemUnlocked(UnlockableItems item)
        {
            // A missing key reads as "0", which leaves every bit clear.
            UnlockableItems itemsOpenByDefault =
                (UnlockableItems) Utils.ToInt(_keyValue.GetValueAlways(INTERFACE_LOCKERS_KEY, "0"));

            // A skipped tutorial reports every item as unlocked regardless of the mask.
            return ConsoleManager.IsTutorialSkiped || UnlockedItemsExtensions.HasFlag(itemsOpenByDefault, item);
        }

        public void SetLockState(UnlockableItems item, bool unlocked)
        {
            // Example: with "4" stored (ConsumablePanel), unlocking HQButton sends "132", and
            // locking ConsumablePanel from there gives 128. _keyValue itself is not written here.
            int itemsOpenByDefault = Utils.ToInt(_keyValue.GetValueAlways(INTERFACE_LOCKERS_KEY, "0"));

            if (unlocked)
            {
                itemsOpenByDefault |= (int) item;
            }
            else
            {
                itemsOpenByDefault &= ~ (int)item;
            }

            // Only unlocking LabButton passes the extra "labUnlocked" key; every other call passes
            // an empty string.
            var addKey = item == UnlockableItems.LabButton && unlocked ? "labUnlocked" : string.Empty;

            SetValueCommand.Exec(INTERFACE_LOCKERS_KEY, itemsOpenByDefault.ToString(), addKey);
            CommandsStreams.Main.OnNext(EVENT_STATE_CHENGED, item, unlocked);
        }
    }
}
