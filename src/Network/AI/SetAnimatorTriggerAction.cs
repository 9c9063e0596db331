using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class SetAnimatorTriggerAction : ActionBase
    {
        public string TriggerName;
        
        /// <summary> 
        /// Длительность вызывается отдельно, так как не все вызовы анимации - атаки. </summary>
        public float Duration;

        /// <summary> точка спавна задаётся в Pill.prefab.WallSpawnSlot/SlotHandler и выворачивается налево/направо по высоте.
        /// Но бот по умолчанию разворачивается лицом к игроку (bot.LookAtOpponent();).
        /// Поэтому, для монстров, которые появляются из стен, крайне желательно указать AlignRotation = true. </summary>
        public bool AlignRotation;

        /// <summary>
        /// Duration is set separately from the trigger because not every animation is an attack.
        /// </summary>
        public override float BeginInvoke(Bot bot)
        {
            bot.CurrentUnit.SetAnimatorTrigger(TriggerName);
            return Duration;
        }

        /// <summary>
        /// While the action runs, rotation is copied from the slot point every frame, overriding
        /// any turn toward the opponent.
        /// </summary>
        public override void Invoke(Bot bot)
        {
            var unit = bot.CurrentUnit;
            if (unit != null && AlignRotation)
            {
                unit.transform.rotation = bot.CurrentSlot.Point.transform.rotation;
                Utils.CLog(Utils.AddParam(Utils.AddParam("Aligning rotation", unit.transform.rotation), bot.CurrentSlot.Point.transform.rotation), null);
            }
        }
    }

    [AddComponentMenu("AI/Set Animator Trigger Action")]
    public class SetAnimatorTriggerActionDescription : ActionDescription
    {
        public SetAnimatorTriggerAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
