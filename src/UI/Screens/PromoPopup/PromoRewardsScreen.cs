/*
 * Shows a bonus log's rewards one row at a time. InitWithContext resets the pooled rows, reads the
 * log, the close callback and an optional title key from the context, then shows the first row.
 * Each EVENT_SHOW_NEXT received while the screen is enabled adds the next row until the list runs
 * out. On disable, the close callback is scheduled for the next frame and the subscription is
 * dropped.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using UI.Screens.Common;
using ServerSide.Responces;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.PromoPopup
{
    [UiScreen(Type = ScreenType.PromoRewards)]
    public class PromoRewardsScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private Text _title;

        [SerializeField]
        private BonusCommonView _bonusView;

        [SerializeField]
        private RectTransform _content;

        private MonoBehaviourPool<BonusLogView> _bonusViewPool;

        private CompositeDisposable _subscriptions;

        private BonusLogInfo _bonusLogInfo;

        private int _nextIndex;

        private System.Action _closeCallback;

        private void Awake()
        {
            // Rows come from a pool built from the serialized BonusCommonView template, under
            // _content.
            _bonusViewPool = new MonoBehaviourPool<BonusLogView>(_bonusView, _content, 4);
        }

        private void OnEnable()
        {
            // Disposes any earlier subscription first, so repeated enables do not subscribe twice.
            Utils.DisposeAndSetNull(ref _subscriptions);

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(BonusLogView.EVENT_SHOW_NEXT, ShowNext),
            };
        }

        private void ShowNext()
        {
            // The bound on _nextIndex makes extra show-next events do nothing once every row is
            // shown.
            if (_nextIndex < _bonusLogInfo.Items.Count && _bonusLogInfo.Items.Count > 0)
            {
                var view = _bonusViewPool.Take();
                BonusLogItem bonus = _bonusLogInfo.Items[_nextIndex];
                (view.transform as RectTransform).SetSiblingIndex(_nextIndex);
                view.Initialize(bonus);

                _nextIndex++;
            }
        }

        private void OnDisable()
        {
            // The callback is handed to the scheduler to run on the next frame instead of being
            // called during disable.
            var scheduledCloseCallback = global::Common.Scheduler.ScheduledActionFactory.CreateNextFrameAction(_closeCallback);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledCloseCallback);

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void InitWithContext(object context)
        {
            // Resetting the index and releasing pooled rows lets the same screen be reused for a
            // new log.
            _nextIndex = 0;
            _bonusViewPool.ReleaseAll();
            _bonusLogInfo = context.GetFromContext<BonusLogInfo>();
            _closeCallback = context.GetFromContext<System.Action>();

            var title = context.GetFromContext<string>();
            // Without a title key, the previous title text is kept.
            if (title.IsNonEmpty())
            {
                _title.text = ServerData.Storage.GetStorage().GetPhrase(title);
            }

            ShowNext();
        }
    }
}
