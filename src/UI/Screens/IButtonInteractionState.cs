/*
 * Takes an observable boolean for whether a button is interactable.
 */
using Yarx.Subjects;

namespace UI.Screens
{
    public interface IButtonInteractionState
    {
        void SetInteractableObservable(UnityBehavior<bool> interactable);
    }
}
