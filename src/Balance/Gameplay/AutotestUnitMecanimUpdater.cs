/*
 * Ties a unit's animators to the autotest clock. On each EVENT_UPDATE tick every child Animator is
 * advanced by GameTime.DeltaTime, so animation keeps pace with simulated time rather than the real
 * frame.
 */
using Assets.Scripts.Common;
using ServerSide.Time;
using UnityEngine;
using Yarx;

namespace Balance.Gameplay
{
	public class AutotestUnitMecanimUpdater: MonoBehaviour
	{
		private CompositeDisposable _subscriptions;
		private Animator[] _animators;

		private void Awake()
		{
			_animators = GetComponentsInChildren<Animator>();
			foreach (var animator in GetComponentsInChildren<Animator>())
			{
				animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			}
		}

		private void OnEnable()
		{
			// Dropping any earlier subscription first prevents a second handler from being added
			// after re-enabling.
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe(AutotestGameTime.EVENT_UPDATE, OnAutotestUpdate)
			};
		}

		private void OnAutotestUpdate()
		{
			if (_animators != null && _animators.Length > 0)
			{
				foreach (var animator in _animators)
				{
					animator.Update(GameTime.DeltaTime);
				}
			}
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
