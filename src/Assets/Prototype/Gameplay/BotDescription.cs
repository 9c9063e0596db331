/*
 * Holds a bot's BotInfo and hands out the ActionDescription components attached to the same
 * GameObject; the string constants are public key names.
 */
using System.Collections.Generic;
using Network;
using Network.AI;
using UnityEngine;

namespace Assets.Prototype.Gameplay
{
    public class BotDescription : MonoBehaviour
    {
        public const string INFO_KEY = "info";
        public const string ACTIONS_KEY = "actions";
        public const string PRIMARY_WEAPON_KEY = "weaponType";
        public const string SECONDARY_WEAPON_KEY = "secondaryWeaponType";
        public const string CONTAINS_SHOOT_ACTIONS = "containsShootActions";

        public BotInfo Info;

        public List<ActionDescription> GetActions()
        {
            // Builds a new list on each call, so changing it leaves the components untouched.
            return new List<ActionDescription>(GetComponents<ActionDescription>());
        }
    }
}
