/*
 * Hides an FX object while this object sits under a T component (FightPrepareModelController here)
 * and shows it otherwise, rechecked only when its parent changes.
 */
namespace UI
{
    using UnityEngine;

    public sealed class FXStateSwitcher : AbstractFXStateSwitcher<FightPrepareModelController>
    {
    }

    public abstract class AbstractFXStateSwitcher<T> : MonoBehaviour where T : Component
    {
        [SerializeField]
        private GameObject _fxObject;

        // MonoBehaviour

        private void OnTransformParentChanged()
        {
            this._fxObject.SetActive(!this.GetComponentInParent<T>());
        }
    }
}
