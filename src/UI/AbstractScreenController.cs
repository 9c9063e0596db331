/*
 * Base for a flow that opens a screen and reports when it is done. OpenAndAwaitScreenClose waits
 * one frame and stores the callback. It then either completes at once, when there is no user info
 * or the subclass says to skip, or runs the subclass's FlowScreens coroutine and completes after
 * it. Screen-closed events are filtered to TargetScreenType before they reach the OnScreenClosed
 * hook.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using ServerSide;
using Yarx;

namespace UI
{
	public abstract class AbstractScreenController: IDisposable
	{
		private CompositeDisposable _subscriptions;
		private Action _onComplete;

		protected AbstractScreenController()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed",this.OnScreenClosed)
			};

		}

		protected abstract ScreenType TargetScreenType { get; }

		protected abstract IEnumerator FlowScreens(UserInfo userInfo);
		
		protected abstract bool ShouldSkipScreen(UserInfo userInfo);
		
		public virtual void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			_onComplete = null;
		}
		
		private void OnScreenClosed(ScreenType screenType)
		{
			if (screenType != TargetScreenType)
			{
				return;
			}
			OnScreenClosed();
		}
		
		/// <summary>
		/// Calls the callback at most once and then clears it; Dispose also clears it, so a
		/// disposed controller never reports completion.
		/// </summary>
		private void DoOnComplete()
		{
			if (_onComplete == null)
			{
				return;
			}
			_onComplete();
			_onComplete = null;
		}
		
		public IEnumerator OpenAndAwaitScreenClose(Action onComplete)
		{
			yield return null;

			_onComplete = onComplete;
			var userInfo = UserInfo.GetUserInfo();
			if (userInfo == null || ShouldSkipScreen(userInfo))
			{
				DoOnComplete();
				yield break;
			}
			yield return FlowScreens(userInfo);
			
			DoOnComplete();
		}

		protected virtual void OnScreenClosed() {}
		
	}
}
