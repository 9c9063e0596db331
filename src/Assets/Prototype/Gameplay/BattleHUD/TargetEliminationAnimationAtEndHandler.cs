/*
 * Hides its own game object whenever EventHandler is called, ignoring the string argument.
 */
using UnityEngine;

namespace Assets.Prototype.Gameplay.BattleHUD
{
    internal class TargetEliminationAnimationAtEndHandler : MonoBehaviour
    {
        public void EventHandler(string mecanimParameter)
        {
            gameObject.SetActive(false);
        }
    }
}
