/*
 * After a fight, shows fight statistics and upgrade recommendations over a rendered character
 * view. Its context carries the local game and a statistic behaviour holding previous and current
 * values. Closing it, by its own button or through the UI manager's closing event, refocuses the
 * globe on the last fight unless the recommendation button was used.
 */
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using JetBrains.Annotations;

namespace UI.Screens.BaseMission
{
    [UiScreen(Type = ScreenType.UpgradeRecomendation)]
    public class UpgradeRecommendationScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private FightStatisticView _fightStatisticView;
        [SerializeField]
        private RecommendationView _recommendationView;
        [SerializeField]
        private RawImage _rawImage;

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Cleared by the recommendation button event and never set back to true here, so once that
        /// event fires, this instance skips the refocus on every later close.
        /// </summary>
        private bool _shouldFocusOnClose = true;
        public void InitWithContext(object context)
        {
            var localGame = context.GetFromContext<ILocalGame>();
            var fightStatistic = context.GetFromContext<UnityBehavior<FightStatistic>>();
            var user = UserInfo.GetUserInfo();
            // Without a current statistic neither view is initialized, and both keep their earlier
            // content.
            if (fightStatistic.CurrentValue == null)
                return;

            _fightStatisticView.Initialize(localGame, user, fightStatistic.PrevValue, fightStatistic.CurrentValue);
            _recommendationView.Initialize(fightStatistic.CurrentValue, localGame.GetFraction());
        }

        [UsedImplicitly]
        public void Close()
        {
            UIManager.CloseScreen(ScreenType.UpgradeRecomendation);
            OnClose();
        }

        private void OnClose()
        {
            if (_shouldFocusOnClose)
            {
                var lastFightInfo = LastFightInformation.LoadFightInfo();
                FocusLastFightController.SetFocusOnBaseFlag();
                FocusLastFightController.FocusLastPoint(Storage.GetStorage(), UserInfo.GetUserInfo(), lastFightInfo);
            }
        }

        private void OnEnable()
        {
            // Points the shared character camera at this screen's raw image; OnDisable resets the
            // target.
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.UpgradeRecomendation);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closingScreen", OnClosedScreen),
                CommandsStreams.Main.Subscribe("RecommendationButton.eventOpenRecommendation", OnOpenRecommendation)
            };
        }

        private void OnOpenRecommendation()
        {
            _shouldFocusOnClose = false;
        }

        private void OnClosedScreen(ScreenType screenType)
        {
            // The closing event is broadcast for every screen, so events for other screens are
            // ignored.
            if (screenType != ScreenType.UpgradeRecomendation)
                return;
            OnClose();
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
