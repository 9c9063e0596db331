/*
 * Plays a chest's opening animation when the ChestItem.Open message is published on the main
 * command stream.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.Chests
{
    /// <summary>
    /// View for chest item
    /// </summary>
    public class ChestItem : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        CompositeDisposable _subscriptions;

        /// <summary>
        /// Event for opening chest
        /// </summary>
        public const string EVENT_OPEN_CHEST = "ChestItem.Open";

        public void OnEnable()
        {
            // The subscription exists only while the object is enabled, and every enabled
            // ChestItem reacts to the same message.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_OPEN_CHEST, OnOpenChest)
            };
        }

        private void OnOpenChest()
        {
            _animator.SetTrigger("opening");
        }

        void OnDisable()
        {
            // Disposing drops the subscription, so a disabled chest ignores open messages until it
            // is enabled again.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
