/*
 * Shows a patrol marker on a globe while its patrol is active and keeps its animation in step with
 * other active markers. Initialize subscribes to the patrol's IsPatrolling flag and to EVENT_GET
 * on the main command stream, where a posted callback is handed this view. When the patrolling
 * state changes, the view toggles its root and animator. It then gets the views returned by
 * GetListFromStream for EVENT_GET and copies the clip's normalized time from another patrolling
 * view.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.Patrol
{
    public class PatrolPointGlobeView : MonoBehaviour
    {
        public const string EVENT_GET = "PatrolPointGlobeView.EventGet";

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private GameObject _root;

        private CompositeDisposable _subscriptions;

        public Animation Animation { get { return _root.GetComponent<Animation>(); } }

        public void Initialize(PatrolInfo patrol)
        {
            _subscriptions = new CompositeDisposable
            {
                patrol.IsPatrolling.Subscribe(OnPatrollingStateChange),
                CommandsStreams.Main.Subscribe<System.Action<PatrolPointGlobeView>>(EVENT_GET, OnEventGet)
            };
        }

        private void OnEventGet(System.Action<PatrolPointGlobeView> callback)
        {
            callback(this);
        }

        private void OnPatrollingStateChange(bool isPatrolling)
        {
            // With no animator the view disposes its subscriptions, so it stops reacting to later
            // patrol changes.
            if (_animator == null)
            {
                OnDisable();
                return;
            }
            IsPatrolling = isPatrolling;
            // The assignment both sets the animator's enabled flag and supplies the value passed
            // to SetActive, so root visibility and animator state always match.
            _root.SetActive(_animator.enabled = isPatrolling);

            List<PatrolPointGlobeView> renderers = Assets.Scripts.Common.Utils.GetListFromStream<PatrolPointGlobeView>(EVENT_GET);
            // Excludes this view; if no other view is patrolling, this animation keeps its own
            // timing.
            PatrolPointGlobeView renderer = renderers.Find(view => view != this && view.IsPatrolling);

            if (renderer != null)
            {
                string clipName = Animation.clip.name;
                float normalzedTime = renderer.Animation[clipName].normalizedTime;
                Animation[clipName].normalizedTime = normalzedTime;
            }
        }

        public bool IsPatrolling { get; set; }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
