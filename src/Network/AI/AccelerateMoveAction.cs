/*
 * A bot action that moves the bot to a free slot at a random nearby point. It uses a velocity, an
 * acceleration curve and a strafe flag set in the inspector, and a component wraps it so it can be
 * added in the editor.
 */
using UnityEngine;

namespace Network.AI
{
    [System.Serializable]
    public class AccelerateMoveAction : ActionBase
    {
        public float Velocity;
        public AnimationCurve Accelerate;
        public bool Strafe;


        public override bool IsAvailable(Bot bot)
        {
            if (base.IsAvailable(bot))
                return bot.GetNearPoints().Count > 0;
            return false;
        }

        public override float BeginInvoke(Bot bot)
        {
            var neighbors = bot.GetNearPoints();
            if (neighbors.Count > 0)
            {
                // A random non-negative int taken modulo the count gives an index in range; for
                // example, 3 points give an index from 0 to 2.
                var point = neighbors[UnityEngine.Random.Range(0, int.MaxValue) % neighbors.Count];
                var slot = point.TakeFreeSlot();

                // A point with no free slot ends the attempt at once with 0, just as an empty
                // neighbor list does.
                if (slot != null)
                {
                    bot.Move(slot, Velocity, 0f, Accelerate, Strafe);
                    // This time is unbounded, so the started move finishes through OnStopMove.
                    return float.PositiveInfinity;
                }
            }

            return 0f;
        }


        public override void Invoke(Bot bot)
        {}


        public override void OnStopMove(Bot bot)
        {
            bot.StopAction();
        }
    }

    [AddComponentMenu("AI/Accelerate Move Action")]
    public class AccelerateMoveActionDescription : ActionDescription
    {
        public AccelerateMoveAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
