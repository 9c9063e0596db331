/*
 * Forwards each autotest clock tick to a single callback while the component is enabled.
 */
using System;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace Balance.Gameplay
{
	public class AutotestUpdateReceiver: MonoBehaviour
	{
		private CompositeDisposable _subscriptions;
		private Action _callback;

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe(AutotestGameTime.EVENT_UPDATE, OnAutotestUpdate)
			};
		}

		/// <summary>
		/// Replaces any earlier callback instead of adding to it.
		/// </summary>
		public void SetUpdateCallback(Action callback)
		{
			_callback = callback;
		}

		private void OnAutotestUpdate()
		{
			_callback.SafeInvoke();
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
