/*
 * Renders one row of the patrol list and reports taps back to PatrollingCompanionsList. Initialize
 * must run first. A null entry makes the row a hidden stub with no animator or subscriptions. A
 * real entry fills the companion view, sets the animator State and re-evaluates it whenever
 * IsSelected changes. LateUpdate fades the row near the viewport's edges.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;

namespace UI.Screens.Patrol
{
    public class PatrollingCompanionsListItem : MonoBehaviour
    {
        [SerializeField] private PatrollingCompanionInfo _companionInfoView;
        [SerializeField] private AnimationCurve _alphaCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private Animator _animator;
        public const string ANIM_INT_STATE = "State";
        private RectTransform _scroll;
        private CompositeDisposable _subscriptions;
        private CanvasGroup _canvasGroup;
        private PatrollingCompanionsList.ListItem _listItem;
        private PatrolInfo _patrolInfo;

        public Animator Animator
        {
            get { return _animator ? _animator : (_animator = GetComponent<Animator>()); }
        }

        public StateE State
        {
            get {return (StateE)Animator.GetInteger(ANIM_INT_STATE);}
            set {Animator.SetInteger(ANIM_INT_STATE, (int)value);}
        }

        /// <summary>
        /// Written as the row animator's State integer, numbered 0 to 5 in declaration order.
        /// </summary>
        public enum StateE
        {
            UnselectedFree,
            UnselectedBusy,
            SelectedCanHire,
            SelectedFree,
            SelectedBusyOtherSector,
            SelectedBusySelfSector
        }

        public void Initialize(PatrollingCompanionsList.ListItem item, RectTransform scroll, PatrolInfo patrolInfo)
        {
            _patrolInfo = patrolInfo;
            _canvasGroup = _canvasGroup ? _canvasGroup : gameObject.GetComponentAlways<CanvasGroup>();
            _scroll = scroll;
            _listItem = item;
            if (IsStub())
            {
                Animator.enabled = false;
                gameObject.SetVisible(false);
                // Disposing in both branches stops a reused row from reacting to the entry it
                // showed before.
                _subscriptions.DisposeAndSetNull();
            }
            else
            {
                Animator.enabled = true;
                gameObject.SetVisible(true);
                _companionInfoView.Initialize(item.CompanionInfo);
                UpdateState();
                _subscriptions.DisposeAndSetNull();
                _subscriptions = new CompositeDisposable
                                 {
                                     _listItem.IsSelected.Subscribe(_ => UpdateState()),
                                 };
            }
        }

        /// <summary>
        /// Works in the viewport's local x. Right of xToHide (half the viewport width minus the row
        /// width) or left of xToShow (minus half the viewport width), alpha falls along _alphaCurve
        /// over one row width. Example: a viewport of 600 and a row of 200 give xToHide 100; a row
        /// at x 200 is half-way, so alpha is the curve at 0.5, which is 0.5 for the default linear
        /// curve. At x 300 or more, alpha is the curve at 0.
        /// </summary>
        private void LateUpdate()
        {
            if (IsStub()) return;
            var posInScroll = _scroll.InverseTransformPoint(transform.position);
            var width = ((RectTransform) transform).rect.width;
            var scrollWidth = _scroll.rect.width;
            float alpha;
            var xToHide = scrollWidth*.5f - width;
            var xToShow = -scrollWidth*.5f;
            if (posInScroll.x > xToHide)
            {
                alpha = _alphaCurve.Evaluate(1f - Mathf.Clamp01((posInScroll.x - xToHide)/width));
            }
            else if (posInScroll.x < xToShow)
            {
                alpha = _alphaCurve.Evaluate(1f - Mathf.Clamp01((-posInScroll.x + xToShow)/width));
            }
            else
            {
                alpha = 1;
            }
            _canvasGroup.alpha = alpha;
        }

        private bool IsStub()
        {
            return _listItem == null;
        }

        /// <summary>
        /// A selected offer shows SelectedCanHire. A selected companion on patrol shows
        /// SelectedBusySelfSector for this sector or SelectedBusyOtherSector for another, and is
        /// otherwise SelectedFree. Unselected rows only distinguish busy from free.
        /// </summary>
        public void UpdateState()
        {
            if (_listItem.IsSelected.CurrentValue)
            {
                State = (_listItem.Type.CurrentValue == PatrollingCompanionsList.ListItem.TypeE.Offer)
                            ? StateE.SelectedCanHire
                            : (_listItem.CompanionInfo.IsPatrolling.CurrentValue)
                                  ? (_listItem.CompanionInfo.PointId.CurrentValue == _patrolInfo.GlobeSector.Id ? StateE.SelectedBusySelfSector : StateE.SelectedBusyOtherSector)
                                  : StateE.SelectedFree;
            }
            else
            {
                State = _listItem.CompanionInfo.IsPatrolling.CurrentValue
                            ? StateE.UnselectedBusy
                            : StateE.UnselectedFree;
            }
        }

        private void OnDisable()
        {
            _subscriptions.DisposeAndSetNull();
        }

        /// <summary>
        /// Stub rows publish nothing, so the list never gets a null entry from a tap.
        /// </summary>
        [UsedImplicitly]
        public void OnSelect()
        {
            if (IsStub()) return;
            CommandsStreams.Main.OnNext(PatrollingCompanionsList.EVENT_ITEM_SELECTED, _listItem);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            if (IsStub()) return;
            CommandsStreams.Main.OnNext(PatrollingCompanionsList.EVENT_ITEM_CLICKED, _listItem);
        }
    }
}
