/*
 * Citadel info screen showing population, reputation, the discount tied to reputation, and trend
 * arrows for both. The context supplies the mission whose picture is shown. The population and
 * reputation streams and the history-updated event are subscribed in InitWithContext and disposed
 * on disable. Static helpers report whether a citadel-like event is active and still has fights
 * left.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Citadel
{
    [UiScreen(Type = ScreenType.CitadelInfo)]
    public class CitadelInfo : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private Text _reputationLabel;
        [SerializeField]
        private Text _discountLabel;
        [SerializeField]
        private Text _populationLabel;
        [SerializeField]
        private MissionInfoImage _missionInfoPicture;
        [SerializeField]
        private TrendIcon _reputationTrendIcon;
        [SerializeField]
        private TrendIcon _populationTrendIcon;

        private CompositeDisposable _subscriptions;
        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public static bool HasActiveEvent()
        {
            return UserInfo.GetUserInfo().Events.HasActiveCitadelLikeEvent;
        }

        public static bool IsCitadelEventActiveAndFightsAvailable(UserInfo userInfo, Storage storage)
        {
            return userInfo.Events.HasActiveCitadelLikeEvent &&
                   userInfo.CitadelAttackCurrentFightIndex.CurrentValue < storage.CitadelAttacksSettings.ObjectId.Fights.Count;
        }

        public void InitWithContext(object context)
        {
            var userInfo = UserInfo.GetUserInfo();
            var mission = context.GetFromContext<Mission>();
            _missionInfoPicture.SetSprite(AtlasManager.Load(mission.Picture));

            _subscriptions = new CompositeDisposable
            {
                userInfo.CitadelPopulation.Subscribe(UpdatePopulation),
                userInfo.CitadelReputation.Subscribe(UpdateReputation),
                CommandsStreams.Main.Subscribe("UserInfo.CitadelHistoryUpdated", UpdateCitadelHistory)
            };

            // Called directly so the trends show before any history event arrives.
            UpdateCitadelHistory();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdatePopulation(int population)
        {
            _populationLabel.text = population.ToString();
        }

        private void UpdateReputation(int reputation)
        {
            _reputationLabel.text = reputation.ToString();
            var storage = Storage.GetStorage();
            // Takes the first tier, in list order, whose threshold the reputation reaches, so the
            // list order decides which tier applies. With tiers 100, 50 and 0 in that order and
            // reputation 70, the 50 tier is chosen.
            var discountItem = storage.CitadelSettings.Reputations.Find(item => reputation >= item.Reputation);
            // The discount is rounded to a whole number for the phrase.
            _discountLabel.text = GeneratorUtils.GetPhrase(storage, "CitadelInfo_Sale").F(Mathf.RoundToInt(discountItem.Discount));
            // A zero discount turns the sale animation state off.
            _animator.SetBool("isSale", !Mathf.Approximately(discountItem.Discount, 0f));
        }

        private void UpdateCitadelHistory()
        {
            var userInfo = UserInfo.GetUserInfo();
            _populationTrendIcon.SetTrend(GetTrend(userInfo.CitadelPopulationHistory));
            _reputationTrendIcon.SetTrend(GetTrend(userInfo.CitadelReputationHistory));
        }

        private TrendIcon.TrendType GetTrend(int[] history)
        {
            // Compares the first two entries: history [12, 10] gives Positive, [10, 12] gives
            // Negative, and equal values give None. An array shorter than two throws.
            if (history[0] > history[1])
                return TrendIcon.TrendType.Positive;
            if (history[0] < history[1])
                return TrendIcon.TrendType.Negative;

            return TrendIcon.TrendType.None;
        }
    }
}
