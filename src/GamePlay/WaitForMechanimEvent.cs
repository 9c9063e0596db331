/*
 * Waits in a Unity coroutine until either the animation stream or the Mecanim broadcaster reports
 * an event with the given name, whichever comes first. The first match sets the flag and disposes
 * both subscriptions.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace GamePlay
{
	public class WaitForMechanimEvent : CustomYieldInstruction
	{
		private readonly string _eventName;
		/// <summary>
		/// True once the event has arrived, which is the opposite of what Unity's keepWaiting
		/// means; the property negates it.
		/// </summary>
		private bool _keepWaiting;

		public const string EVENT_ANIMATION = "Grenade.EventAnimation";

		private CompositeDisposable _subscriptions;

		public WaitForMechanimEvent(string eventName)
		{
			_eventName = eventName;
			_subscriptions = new CompositeDisposable(
				CommandsStreams.Main.Subscribe<string>(EVENT_ANIMATION, OnAnimationEvent),
				CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
			);
		}

		private void OnMecanimEvent(string name, GameObject go)
		{
			// Names must match exactly; other events leave the wait running.
			if (_eventName != name)
			{
				return;
			}

			_keepWaiting = true;
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnAnimationEvent(string name)
		{
			if (_eventName != name)
			{
				return;
			}

			_keepWaiting = true;
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public override bool keepWaiting
		{
			get { return !_keepWaiting; }
		}
	}
}
