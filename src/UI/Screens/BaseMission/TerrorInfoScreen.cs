/*
 * Fills the info screen for a terror point on the globe from a context holding the globe point
 * and, optionally, the terror itself. InitWithContext resolves the user's point and the terror,
 * and computes the money reward at the current multiplier and at the next rating level. It also
 * sets the stars, distance, picture, fraction icon and an animator state. It stores the battle and
 * rewards that the click handlers reuse. TerrorReward draws one reward as an amount, a big icon
 * and a per-currency rotation.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Money = ServerData.Money;
using Utils = Assets.Scripts.Common.Utils;
using Object = UnityEngine.Object;
using Tools;

namespace UI.Screens.BaseMission
{
    [UiScreen(Type = ScreenType.TerrorInfo)]
    public class TerrorInfoScreen : MonoBehaviour, IInitWithContext
    {
        public const string SHOW_ENEMIES_BOOL = "isShowMonsters";
        [SerializeField] private MissionInfoImage _picture;
        [SerializeField] private Image _stars;
        [SerializeField] private Text _title;
        [SerializeField] private Text _ratingLabel;
        [SerializeField] private Text _distanceLabel;
        [SerializeField] private StarsSettings _starsSettings;
        [SerializeField] private EnemyContainer _enemyContainer;
        [SerializeField] private TerrorReward _terrorReward;
        [SerializeField] private TerrorReward _nextRatingReward;
        [SerializeField] private ResourceRotationSettings[] _resourceRotations;
        [SerializeField] private FractionSettings _fractionSettings;
        [Serializable]
        public class FractionSettings
        {
            public FractionIcons FractionIcons;
            public Image Image;
        }

        private UserInfo _userInfo;
        private Storage _storage;
        private Fight.Battle _battle;
        private Animator _animator;
        private Money.MoneyStruct _moneyReward;
        private Money.MoneyStruct _ratingReward;

        public void InitWithContext(object context)
        {
            var data = context.GetFromContext<GlobePoints>();
            var storageTerror = context.GetFromContext<Terror>();

            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            _animator = GetComponent<Animator>();

            // Without the user's own record for this globe point, nothing is filled in.
            ServerSide.UserInfoComponents.TerrorInfo.Point point = _userInfo.TerrorInfo.Points.Find(i => i.PointId == data.Id);
            if (point == null)
            {
                return;
            }

            // If storageTerror is null then we init it from globe point.
            if (storageTerror == null)
            {
                // Only terror-type points can supply the terror; other types leave the screen
                // unfilled.
                if (data.GetCurrentType() != GlobePoints.TypeE.terror)
                {
                    return;
                }
                storageTerror = _storage.Terrors[point.TerrorId];
            }
            // The battle for the user's current fight in this terror, which the enemy list shows.
            _battle = storageTerror.GetBattle(storageTerror.GetCurrentFightIndex(_userInfo));

            // Only the first reward entry is shown, read as a money bonus.
            var pointReward = point.Rewards.Items[0] as BonusMoneyInfo;
            TerrorType terrorType = storageTerror.Type;
            var level = _userInfo.GetCurrentRewardMultiplier();
            var currentMultiplier = pointReward.MoneyType.Scalable ? level : 1;
            // Scalable currencies are multiplied by the current reward multiplier and floored;
            // others keep their base value. For example, a value of 150 with multiplier 2 gives
            // 300.
            _moneyReward = new Money.MoneyStruct(Storage.GetStorage(), pointReward.MoneyType.Code, Mathf.FloorToInt(pointReward.Value*currentMultiplier));
            _terrorReward.Init(_moneyReward.MoneyType, _moneyReward.Money, _resourceRotations);

            // The rating needed for the next multiplier is the key into the settings table, giving
            // a preview of the reward at that rating.
            var nextRatingLevel = _userInfo.GetRatingForNextMultiplier();
            var ratingMultiplier = _storage.TerrorsSettings.PvpRatingMultiplier[nextRatingLevel];
            var multiplier = pointReward.MoneyType.Scalable ? ratingMultiplier  : 1;
            _ratingReward = new Money.MoneyStruct(Storage.GetStorage(), pointReward.MoneyType.Code, Mathf.FloorToInt(pointReward.Value*multiplier));
            _nextRatingReward.Init(_ratingReward.MoneyType, _ratingReward.Money, _resourceRotations);

            _ratingLabel.text = nextRatingLevel.ToString();

            SetStars(terrorType.Complexity);
            _distanceLabel.text = Utils.F(_storage.GetPhrase("MissionInfoDistanceValue"), data.Distance);

            var maxDistance = HelicopterUtils.GetHelicopterModifiedDistance();
            // Distance is compared against the helicopter range after modifiers.
            var isTooFar = data.Distance > maxDistance;

            _picture.SetSprite(AtlasManager.Load(storageTerror.Picture), isTooFar);

            // The checks run in order, so the first match wins: out of range gives 1, complexity 4
            // gives 3, a rating below the next threshold gives 0, and anything else gives 2. For
            // example, a point in range with complexity 2 and rating 900, where the next level is
            // 1000, gives 0.
            int state;
            if (isTooFar)
            {
                state = 1;
            }
            else if (IsTerror4(storageTerror))
            {
                state = 3;
            }
            else if (!(nextRatingLevel <= _userInfo.Rating.CurrentValue))
            {
                state = 0;
            }
            else
            {
                state = 2;
            }
            _animator.SetInteger("InfoState", state);

            // If no icon matches the fraction, the previous sprite stays.
            FractionIcons.FractionIcon icon = _fractionSettings.FractionIcons.Icons.Find(i => i.FractionId == storageTerror.Fraction.Id);
            if (icon != null)
            {
                _fractionSettings.Image.sprite = icon.Sprite;
            }
        }

        private static bool IsTerror4(Terror terror)
        {
            return terror != null && terror.Type.Complexity == 4;
        }

        private void SetStars(int count)
        {
            _stars.sprite = _starsSettings.GetSprite(count);
            // Width follows the count out of four; for example, 3 stars sets anchorMax.x to 0.75.
            _stars.rectTransform.anchorMax = new Vector2(count/4f, 0.5f);
        }

        [UsedImplicitly]
        public void ShowOrHideEnemies()
        {
            ShowOrHideEnemies(_battle, _animator, _enemyContainer, this);
        }

        [UsedImplicitly]
        public void ShowInfoPopup()
        {
        }

        /// <summary>
        /// Toggles the animator bool. Showing sets it and fills the container with the battle.
        /// Hiding broadcasts a selection reset first and clears the bool one frame later on the
        /// holder's coroutine.
        /// </summary>
        public static void ShowOrHideEnemies(Fight.Battle battle, Animator animator, EnemyContainer container, MonoBehaviour holder)
        {
            // Holds the current state, which is inverted below.
            var newState = animator.GetBool(SHOW_ENEMIES_BOOL);
            var showEnemies = !newState;

            if (showEnemies)
            {
                animator.SetBool(SHOW_ENEMIES_BOOL, true);
                container.InitWithContext(battle);
            }
            else
            {
                CommandsStreams.Main.OnNext("EnemyItem.ResetSelection");
                holder.StartCoroutine(Utils.DoFrameLater(holder, () => animator.SetBool(SHOW_ENEMIES_BOOL, false)));
            }
        }

        [UsedImplicitly]
        public void OnRewardClick()
        {
            // Both click handlers open the popup with the amounts computed in InitWithContext.
            UIManager.OpenScreen(ScreenType.ResourceInfoPopup, Utils.WrapToContext(_moneyReward.MoneyType, _moneyReward.Money));
        }

        [UsedImplicitly]
        public void OnRatingClick()
        {
            UIManager.OpenScreen(ScreenType.ResourceInfoPopup, Utils.WrapToContext(_ratingReward.MoneyType, _ratingReward.Money));
        }
    }

    public class TerrorReward : MonoBehaviour
    {
        [SerializeField] private Image _picture;
        [SerializeField] private Text _amount;

        public void Init(MoneyType moneyType, int amount, IResourceItemRotationInfo[] rotationSettings)
        {
            _amount.text = amount.ToString();
            _picture.sprite = moneyType.LoadBigIconSprite();

            // The currency code is cast to MoneyCodes to pick this icon's rotation from the given
            // settings.
            ResourceRotationHelper.Rotate(_picture.transform, (ServerSide.AdminInfo.MoneyCodes) moneyType.Code, rotationSettings);
        }
    }
}
