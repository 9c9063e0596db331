/*
 * Unity component that holds a CastPsiSpellAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Cast Psi Spell Action")]
    public class CastPsiSpellActionDescription : ActionDescription
    {
        public CastPsiSpellAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
