/*
 * Shows or hides a loading animation by passing the flag to the Animator's "isLoading" boolean.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class PreloadingIndicator : MonoBehaviour
    {
        [SerializeField] Animator _animator;

        public void ShowLoading(bool isLoading)
        {
            _animator.SetBool("isLoading", isLoading);
        }
    }
}
