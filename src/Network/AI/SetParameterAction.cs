/*
 * Writes a value computed by a WeightModifier into one blackboard parameter when the action
 * begins.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class SetParameterAction : ActionBase
    {
        public Blackboard.Parameters Parameter = Blackboard.Parameters.Parameter1;
        public float Modifier = 1f;
        public WeightModifier.Kind Kind = WeightModifier.Kind.SelfHealth;

        private WeightModifier _weightModifier;

        public override float BeginInvoke(Bot bot)
        {
            // The modifier is built once, from Kind and Modifier, on first use; later edits to
            // those fields do not reach the cached instance.
            _weightModifier = _weightModifier ?? new WeightModifier(Kind, Modifier);
            // The result is rounded to the nearest int before being passed to ChangeValue.
            var value = Mathf.RoundToInt(_weightModifier.Modify(bot, this));
            bot.Blackboard.ChangeValue(Parameter, value);
            return base.BeginInvoke(bot);
        }
    }

    [AddComponentMenu("AI/SetParameter Action")]
    public class SetParameterActionDescription : ActionDescription
    {
        public SetParameterAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
