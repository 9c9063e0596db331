/*
 * Serializable view block filled from a PlayerInfo. It sets the avatar looked up by AvatarId in
 * storage, the country flag drawn with the Blue group, the premium badge's visibility and the
 * nickname. The duel loading screen keeps one per player.
 */
using System;
using Network;
using ServerData;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightLoad
{
    [Serializable]
    public class ProfileView
    {
        [SerializeField]
        private Image _avatar;

        [SerializeField]
        private Image _flag;

        [SerializeField]
        private GameObject _premium;

        [SerializeField]
        private Text _nick;

        public void Init(PlayerInfo playerInfo)
        {
            _avatar.sprite = Storage.GetStorage().Avatars[playerInfo.AvatarId].LoadSprite();
            _flag.sprite = FlagUtils.GetFlagSprite(playerInfo.Country, Groups.Blue);
            _premium.SetActive(playerInfo.HasPremium);
            _nick.text = playerInfo.Name;
        }
    }
}
