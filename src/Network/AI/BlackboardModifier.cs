/*
 * Serializable pair of a blackboard parameter and an integer amount, which Apply passes to
 * Blackboard.ChangeValue.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class BlackboardModifier
    {
        public Blackboard.Parameters Parameter;
        public int Modifier;

        public void Apply(Blackboard blackboard)
        {
            blackboard.ChangeValue(Parameter, Modifier);
        }
    }
}
