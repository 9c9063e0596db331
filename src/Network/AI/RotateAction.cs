/*
 * Turns a unit in place toward its opponent, or toward a map point on the attack side, optionally
 * offset by a deflection angle. BeginInvoke computes the start and target rotations and fires the
 * "Rotate" trigger. It returns an infinite duration, so the action runs until Invoke calls
 * StopAction. Nothing moves until the animator sends "RotateStart", which loads the timer; Invoke
 * then blends toward the target over Duration and holds it for ExitTime.
 */
using System;
using Network.Client;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
	/// <summary>
	/// Boss rotating in place towards its target
	/// </summary>
	[Serializable]
	public class RotateAction : AttackableInZone
    {
	    public float Angle;
	    public float DeflectionAngle;

        /// <summary>
        /// On how many seconds the animation will be extended
        /// </summary>
		public float Duration = 0.1f;
        /// <summary>
        /// CrashActionBase.ExitTime value does not need to be equal to Duration, but can be any positive value that is convenient for designers.
        /// This means that Duration doesn't have a exact meaning in time.
        /// This value should be changed so that the rotation takes no longer than the animation, otherwise it would look ugly.
        /// </summary>
        public float ExitTime = 1f;

        private float _timer;
        private float _angleVelocity;
        private Quaternion _startRotation;
        private Quaternion _targetRotation;

        public override bool IsAvailable(Bot bot)
        {
            var targetAngle = GetTargetAngle(bot);
            var isDeflectDisable = Mathf.Approximately(DeflectionAngle, 0f);
            // Available when the target is at least Angle degrees off the unit's facing, or
            // whenever a non-zero DeflectionAngle is set.
            return base.IsAvailable(bot) && (targetAngle >= Angle || !isDeflectDisable);
        }

        public override float BeginInvoke(Bot bot)
        {
	        _timer = 0f;

            var targetAngle = GetTargetAngle(bot);
			var isDeflectDisable = Mathf.Approximately(DeflectionAngle, 0f);
            if (targetAngle < Angle && !isDeflectDisable)
            {
                // When the target is within Angle and a deflection is set, the action returns zero
                // duration without rotating.
                return 0f;
            }

	        CalculateRotations(bot);

            bot.CurrentUnit.SetAnimatorTrigger("Rotate");
            return Mathf.Infinity;
        }

        public override void Invoke(Bot bot)
        {
			var opponent = bot.GetOpponent();
			var target = bot.GetTarget(opponent);

	        if (_timer > ExitTime)
	        {
				_timer -= ServerSide.Time.GameTime.DeltaTime;
				// rate goes from 0 at Duration + ExitTime to 1 at ExitTime; with Duration 0.1 and
				// ExitTime 1, a timer of 1.05 gives 0.5, halfway between start and target.
				var rate = 1f - Mathf.Clamp01((_timer - ExitTime) / Duration);
				bot.UpdateRotation(Quaternion.Lerp(_startRotation, _targetRotation, rate));
				// Only a non-positive ExitTime lets the blend phase reach zero and end the action
				// here; otherwise the hold phase below ends it.
				if (_timer <= 0f && ExitTime <= 0f)
				{
					bot.StopAction();
				}
	        }
			else if (_timer > 0f)
			{
				_timer -= ServerSide.Time.GameTime.DeltaTime;
				bot.UpdateRotation(_targetRotation);
				if (_timer <= 0f)
				{
					bot.StopAction();
				}
			}
        }

	    public void CalculateRotations(Bot bot)
	    {
            // Both rotations start as the current root rotation; if no target is found, the method
            // returns before the deflection step and the turn does nothing.
            _startRotation = _targetRotation = bot.CurrentUnit.AimingController.GetRootRotation();

		    Transform target = null;
			if (!AttackInZone)
			{
				var opponent = bot.GetOpponent();
				target = bot.GetTarget(opponent);
			}
			else
			{
				switch (AttackSide)
				{
					case GamePlay.ViewSide.Center:
						target = MapPoint.GetBlueCentralPoint().transform;
						break;
					case GamePlay.ViewSide.Left:
						target = MapPoint.GetBlueMainSidePoint(true).transform;
						break;
					case GamePlay.ViewSide.Right:
						target = MapPoint.GetBlueMainSidePoint(false).transform;
						break;
				}
			}

			if (target == null)
				return;

			var rotation = _startRotation;
			if (bot.LookAt(target, ref rotation))
			{
				// The rotation produced by LookAt is read back from the aiming controller as the
				// target, and the unit is put back at the start so that Invoke can blend the turn.
				_targetRotation = bot.CurrentUnit.AimingController.GetRootRotation();
				bot.UpdateRotation(_startRotation);
            }

			var forwardTarget = Quaternion.Euler(0, DeflectionAngle, 0) * _targetRotation;
			var forwardDelta = Quaternion.Angle(_startRotation, forwardTarget);
			var backTarget = Quaternion.Euler(0, -DeflectionAngle, 0) * _targetRotation;
			var backDelta = Quaternion.Angle(_startRotation, backTarget);
			// Of the two offsets, the one needing the smaller turn wins: start 0°, target 90° and
			// deflection 20° give 110° and 70°, so 70° is chosen.
			_targetRotation = forwardDelta > backDelta ? backTarget : forwardTarget;
		}

	    public override void LastInvoke(Bot bot)
        {
		}

        public override void OnAnimatorEvent(Bot bot, string name)
        {
            if (name == "RotateStart")
            {
                _timer = Duration + ExitTime;
            }
        }

        private float GetTargetAngle(Bot bot)
        {
            var opponent = bot.GetOpponent();
            var target = bot.GetTarget(opponent);
            if (target == null)
            {
                return 0f;
            }

            var currentUnit = bot.CurrentUnit;
            var transform = currentUnit.transform;
            var toTarget = target.position - currentUnit.GetAimingBonePosition();
            var forward = transform.forward;
            toTarget.y = forward.y = 0f;
            // The angle is measured on the horizontal plane, so it lies in 0–180 degrees; no
            // target gives 0.
            var angle = Vector3.Angle(forward, toTarget);
            return angle;
        }
    }

	[AddComponentMenu("AI/Rotate Action")]
    public class RotateActionDescription : ActionDescription
    {
        public RotateAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
