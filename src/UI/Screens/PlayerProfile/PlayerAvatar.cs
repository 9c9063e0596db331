/*
 * One avatar tile. Its Animator state shows whether the avatar is selected, unlocked, obtainable
 * from an offer, or still locked behind a statistic goal. Initialize binds the tile to an avatar
 * and looks for an offer whose bonus grants it. It then subscribes to the shared selection event
 * and to the selected-id stream, so every tile refreshes when any avatar is picked. OnClick
 * selects an unlocked avatar, broadcasts the choice and sends SetAvatarCommand to the server.
 * Otherwise it opens a notification describing the offer or the remaining statistic count.
 * Progress values come from the first condition of the avatar's first restriction.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using BaseScene;
using Newtonsoft.Json;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.PlayerProfile
{
    public class PlayerAvatar : MonoBehaviour
    {
        public const string EVENT_SELECTED = "PlayerAvatar.Selected";

        private const string AVATAR_ICON_STATE_INT = "AvatarIconState";

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _restrictionProgress;

        private Avatars _avatar;
        private Yarx.Subjects.UnityBehavior<int> _selectedId;
        private Offers _offerDependency;
        private CompositeDisposable _subscriptions;

        private void UpdateState(bool isSelected)
        {
            // Unlocked avatars show Selected or Default. Locked ones show Star when some offer
            // grants them, and InProgress otherwise.
            var isUnlocked = _avatar.IsUnlocked(UserInfo.GetUserInfo());
            if (isUnlocked)
            {
                SetState(isSelected ? State.Selected : State.Default);
            }
            else
            {
                SetState(_offerDependency != null ? State.Star : State.InProgress);
            }
        }

        /// <summary>
        /// These numbers are written to the "AvatarIconState" Animator integer, so they must match
        /// the animator's conditions.
        /// </summary>
        public enum State
        {
            Default = 0,
            InProgress = 1,
            Selected = 2,
            Star = 3,
        }

        public void Initialize(Avatars avatar, Yarx.Subjects.UnityBehavior<int> selectedId)
        {
            // Pooled tiles are initialized again for other avatars. Old subscriptions are disposed
            // first so handlers bound to a previous avatar stop changing this tile.
            Utils.DisposeAndSetNull(ref _subscriptions);

            _icon.sprite = avatar.LoadSprite();
            _selectedId = selectedId;
            _avatar = avatar;

            // Result is the offer whose bonus list holds an avatar bonus with this avatar's id, or
            // null if there is none.
            _offerDependency = avatar.Storage.Offers.FindValue(offer =>
            {
                var bonus = offer.Bonus.Find(bonus1 =>
                    bonus1.DataIsAvatar() && bonus1.DataAsAvatar().AvatarId.Id == avatar.Id);
                return bonus != null;
            });

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int>(EVENT_SELECTED, OnAvatarSelected),
                _selectedId.Subscribe(id => UpdateState(id == avatar.Id)),
            };

            // The progress label is filled only here, not on later changes.
            UpdateRestrictionProgress();
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnClick()
        {
            var storage = Storage.GetStorage();
            if (_avatar.IsUnlocked(UserInfo.GetUserInfo()))
            {
                UIManager.CloseScreen(ScreenType.Notification);
                // The state changes at once, without waiting for the server reply.
                SetState(State.Selected);
                // Other tiles get this id through OnAvatarSelected and switch back to Default.
                CommandsStreams.Main.OnNext(EVENT_SELECTED, _avatar.Id);
                var cmd = new SetAvatarCommand(_avatar.Id)
                {
                    OnSuccess = data =>
                    {
                    },
                    OnError = Debug.LogError,
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
            }
            else if (_offerDependency != null)
            {
                // Uses the title of the offer's first item bonus, or an empty string when there is
                // none.
                var bonusItem = _offerDependency.Bonus.Find(bonus => bonus.DataIsItem());
                var itemName = bonusItem != null ? bonusItem.DataAsItem().Id.Title : string.Empty;
                var description = GeneratorUtils
                    .GetPhrase(storage, "AvatarNotificationOffer")
                    .F(itemName); 
                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(description));
            }
            else
            {
                // Remaining amount for the hint, for example required 50 minus current 20 gives
                // 30, formatted with the target's title.
                var diff = GetRequiredStatisticValue(_avatar) - GetStatisticValue(_avatar);
                var description = GeneratorUtils.GetPhrase(storage, "AvatarNotification")
                    .F(diff, GetRequiredUnitName(_avatar));             
                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(description));
            }
        }

        private void OnAvatarSelected(int selectedAvatarId)
        {
            UpdateState(_avatar.Id == selectedAvatarId);
        }

        private void OnDisable()
        {
            // Once disabled, the tile stays unsubscribed until Initialize runs again.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void SetState(State state)
        {
            // Reads the Animator on this same GameObject each time.
            GetComponent<Animator>().SetInteger(AVATAR_ICON_STATE_INT, (int)state);
        }

        private void UpdateRestrictionProgress()
        {
            _restrictionProgress.text = "{0}/{1}".F(GetStatisticValue(_avatar), GetRequiredStatisticValue(_avatar));
        }

        /// <summary>
        /// The statistic key is the condition's statistic type in lower camel case. The second
        /// index is the id of the kill-bot or kill-unit target. Avatars with no restrictions report
        /// 0.
        /// </summary>
        private int GetStatisticValue(Avatars avatar)
        {
            if (avatar.Restrictions.Count > 0)
            {
                var restriction = _avatar.Restrictions[0];
                var condition = restriction.Data.Conditions[0].ConditionAsStat();
                var key = condition.StatisticType.ToString().ToLowerCamelCase();
                var data = condition.StatIsKillBot()
                    ? condition.StatAsKillBot().ObjectId.Id.ToString()
                    : condition.StatAsKillUnit().ObjectId.Id.ToString();
                var userInfo = UserInfo.GetUserInfo();
                var value = userInfo.Statistics[key, data].CurrentValue;
                return value;
            }
            return 0;
        }

        private int GetRequiredStatisticValue(Avatars avatar)
        {
            var stat = GetStat(avatar);
            // The requirement is the condition's Min, or 0 when there is no restriction.
            return stat == null ? 0 : stat.Min;
        }

        private string GetRequiredUnitName(Avatars avatar)
        {
            var stat = GetStat(avatar);
            if (stat == null)
            {
                return string.Empty;
            }

            // The name comes from whichever target kind the condition holds, or is empty.
            if (stat.StatIsKillBot())
            {
                return stat.StatAsKillBot().ObjectId.Title;
            }

            if (stat.StatIsKillUnit())
            {
                return stat.StatAsKillUnit().ObjectId.Title;
            }

            return string.Empty;
        }

        private RestrictionType.Restriction.ConditionStruct.StatRestriction GetStat(Avatars avatar)
        {
            if (avatar.Restrictions.Count > 0)
            {
                var restriction = _avatar.Restrictions[0];
                return restriction.Data.Conditions[0].ConditionAsStat();
            }
            return null;
        }
    }
}
