/*
 * Tab button on the tasks screen. A click broadcasts this tab's type on the shared selection
 * event. Every enabled tab, this one included, then sets its animator isActive flag to whether the
 * selected type matches its own. It listens only while enabled, so a disabled tab misses
 * selections.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.Tasks
{
    public class TaskScreenTab : MonoBehaviour
    {
        public const string EVENT_SELECTED = "TaskScreenTab.eventSelected";

        [SerializeField] private Type _type;

        private CompositeDisposable _subscriptions;
        private Animator _animator;

        private Animator Animator
        {
            get { return _animator ?? (_animator = GetComponent<Animator>()); }
        }

        public enum Type
        {
            Active,
            Completed
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Type>(EVENT_SELECTED, OnTabSelected)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_SELECTED, _type);
        }

        private void OnTabSelected(Type selectedTab)
        {
            // True only on the tab whose type matches, so the other tabs clear their highlight.
            Animator.SetBool("isActive", selectedTab == _type);
        }
    }
}
