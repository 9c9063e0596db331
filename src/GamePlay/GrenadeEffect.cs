/*
 * After SetDuration seconds, fires the animator's Expire trigger once; the GrenadeExpired
 * animation event then deactivates the object and its children.
 */
using UnityEngine;

namespace GamePlay
{
	public class GrenadeEffect : MonoBehaviour, IMecanimEventReceiver
	{
		private const string EVENT_ANIMATION = "GrenadeExpired";

		private static readonly int ExpireTrigger = Animator.StringToHash("Expire");
		
		public void SetDuration(float duration)
		{
			_timer = duration;
		}

		/// <summary>
		/// A negative value means no countdown; SetDuration(0) expires on the next frame.
		/// </summary>
		private float _timer = -1.0f;

		public void EventHandler(string mecanimParameter)
		{
			if (mecanimParameter.Equals(EVENT_ANIMATION))
			{
				OnAnimationEvent();
			}
		}

		private Animator GetEffectAnimator()
		{
			var animator = gameObject.GetComponent<Animator>();
			// With no enabled Animator the trigger is skipped and the object stays active.
			if (animator != null && animator.enabled)
			{
				return animator;
			}
			return null;
		}
		
		private void Update()
		{
			if (_timer < 0.0f)
			{
				return;
			}
			_timer -= Time.deltaTime;
			if (_timer >= 0.0f)
			{
				return;
			}
			Expire();
		}

		private void Expire()
		{
			var animator = GetEffectAnimator();
			if (animator != null)
			{
				animator.SetTrigger(ExpireTrigger);				
			}
		}

		private void OnAnimationEvent()
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
