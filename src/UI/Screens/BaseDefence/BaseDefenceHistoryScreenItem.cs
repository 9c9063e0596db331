/*
 * Full-size history row: it adds the attacker's avatar to the base view and uses the long date
 * form, which is the today or yesterday phrase with the time, or the full date with the time.
 */
using System;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.BaseDefence
{
    public class BaseDefenceHistoryScreenItem : BaseDefenceHistoryItemViewBase
    {
        [SerializeField] private Image _userIcon;
        [SerializeField] private Text _clanName;
        [SerializeField] private Image _clanIcon;

        private IDisposable _subscription;

        public override void Init(Storage storage, BaseDefenceHistory.BaseDefenceHistoryItem baseDefenceHistoryItem)
        {
            base.Init(storage, baseDefenceHistoryItem);

            // The avatar is set only for real attackers; on first-mission entries the icon keeps
            // the sprite it already had.
            if (!baseDefenceHistoryItem.IsFirstMission)
                _userIcon.sprite = storage.Avatars[baseDefenceHistoryItem.AvatarId].LoadSprite();
        }

        protected override string FormatDate(Storage storage, DateTime time)
        {
            return GetFormattedDate(storage, time, false);
        }
    }
}
