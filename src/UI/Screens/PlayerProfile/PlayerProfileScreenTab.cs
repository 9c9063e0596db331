/*
 * View of one profile tab. SetSelectedState sets the Animator bool "isSelected". A subscription
 * container is created on each enable and disposed on destroy.
 */
using Assets.Scripts.Common;
using UI.Screens.Common;
using UIExtension;
using UnityEngine;
using Yarx;

namespace UI.Screens.PlayerProfile
{
    public class PlayerProfileScreenTab : MonoBehaviour
    {
        [SerializeField]
        private TypeE _type;
        [SerializeField]
        private Animator _animator;

        private CompositeDisposable _subscriptions;

        public enum TypeE
        {
            Info,
            Weapon,
            Armor,
            Special
        }

        private void OnEnable()
        {
            // Disposes any container from an earlier enable before replacing it.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable();
        }
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        public void SetSelectedState(bool isSelected)
        {
            _animator.SetBool("isSelected", isSelected);
        }
    }
}
