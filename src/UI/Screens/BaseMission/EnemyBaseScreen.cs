/*
 * Fills the enemy base info screen for the globe point passed in as context. InitWithContext looks
 * up the enemy base by the point's Id in the user's EnemyBases. Initialize then sets the name,
 * flag, avatar, premium mark, preview picture and in-range animator state, and ShowRewardItems
 * rebuilds the reward list from a pool made in Awake. The Animator is fetched in InitWithContext,
 * so Initialize relies on being called from there.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Tools;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using System.Linq;
using UI.Screens.Common;
using UI.Screens.FightLoadingPvp;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.BaseMission
{
    [RequireComponent(typeof(Animator))]
    [UiScreen(Type = ScreenType.EnemyBase)]
    public class EnemyBaseScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _enemyPlayerName;
        [SerializeField] private Image _flag;
        [SerializeField] private GameObject _premium;
        [SerializeField] private Image _avatar;
        [SerializeField] private MissionInfoImage _enemyBasePicture;

        [SerializeField] private Transform _rewardContainer;
        [SerializeField] private DroneRewardItem _rewardItem;

        private MonoBehaviourPool<DroneRewardItem> _rewardItemsPool;

        [SerializeField] private Text _enemyLevel;

        [SerializeField] private Text _enemyRating;

        [SerializeField] private Text _distanceLabel;

        private Animator _animator;

        private void Awake()
        {
            _rewardItemsPool = new MonoBehaviourPool<DroneRewardItem>(_rewardItem, _rewardContainer, 4);
        }


        public void InitWithContext(object context)
        {
            _animator = GetComponent<Animator>();
            var point = Utils.GetFromContext<ServerData.GlobePoints>(context);
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            if (!userInfo.EnemyBases.UserPointByGlobePointId.ContainsKey(point.Id))
            {
                Debug.LogError("Cant find enemy base for point " + point.Id);
            }

            var enemyBaseInfo = userInfo.EnemyBases.UserPointByGlobePointId[point.Id];
            Initialize(enemyBaseInfo, point);
            ShowRewardItems(enemyBaseInfo);
        }

        private void ShowRewardItems(EnemyBaseInfo enemyBaseInfo)
        {
            // Every item from a previous showing is returned before new ones are taken, so
            // reopening the screen does not stack rewards.
            _rewardItemsPool.ReleaseAll();
            var rewards = enemyBaseInfo.Rewards.Items;
            for (var i = 0; i < rewards.Count; i++)
            {
                var reward = rewards[i];

                var newItem = _rewardItemsPool.Take();
                newItem.Initialize(reward, true);
                // Setting each item's sibling index to its reward's index makes the on-screen
                // order follow the reward list, whichever pooled object was reused.
                newItem.transform.SetSiblingIndex(i);
            }
        }


        private void Initialize(EnemyBaseInfo enemyBaseInfo, GlobePoints point)
        {
            var storage = Storage.GetStorage();
            var helicopterDistance = HelicopterUtils.GetHelicopterModifiedDistance();
            // The point is in range when the modified helicopter distance covers it; for example,
            // 500 against a point at 450 is in range, while 400 is not.
            var trueMission = helicopterDistance >= point.Distance;
            if (!trueMission)
            {
                // Only out-of-range points fill the distance label, and it shows the point's
                // required distance.
                _distanceLabel.text = Utils.F(GeneratorUtils.GetPhrase(storage, "MissionInfoDistanceValue"), point.Distance);
            }

            _animator.SetInteger("MissionState", trueMission ? 0 : 2);
            _animator.SetBool("hasPremium", enemyBaseInfo.HasPremium);

            // The avatar is looked up in storage by the enemy's AvatarId, and its image is loaded
            // from the atlas.
            _avatar.sprite = AtlasManager.Load(storage.Avatars[enemyBaseInfo.AvatarId].Image);

            _enemyPlayerName.text = enemyBaseInfo.Name;

            _flag.sprite = FlagUtils.GetFlagSprite(enemyBaseInfo.Country, Network.Groups.Blue);

            _premium.gameObject.SetActive(enemyBaseInfo.HasPremium);

            _enemyBasePicture.SetSprite(AtlasManager.Load(storage.BaseDefenseSettings.PreviewOnGlobe), !trueMission);

            _enemyLevel.text = "??";
            _enemyRating.text = "????";
        }
    }
}
