/*
 * Serializable group of a weapon experience row's root object, icon and text, editable together in
 * the inspector.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards {
    [System.Serializable]
    public class WeaponExperience {
        public GameObject Root;
        public Image Icon;
        public Text Experience;
    }
}
