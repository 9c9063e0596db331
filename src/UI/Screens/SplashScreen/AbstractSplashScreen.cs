/*
 * Base class for splash screens. It shows a canvas group with an optional progress bar, takes
 * progress from the main command stream, and fades out on request. InitWithContext acts only when
 * the user's cached splash context names this screen's type. It then resets alpha, progress and
 * state, calls the subclass Initialize, and walks a composite context: int entries set the state,
 * float entries set progress, and load-command entries are run. The blend-out event starts a
 * coroutine that fades alpha over _fadeOutTime unscaled seconds and then posts a close for this
 * ScreenType.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.SplashScreen
{
	public abstract class AbstractSplashScreen : MonoBehaviour, IInitWithContext
	{
		public const string EVENT_UPDATE_PROGRESS = "AbstractSplashScreen.updateProgress";

		[SerializeField]
		private CanvasGroup _canvasGroup;

		[HideTarget("fadeOutTime")]
		[SerializeField]
		private float _fadeOutTime;

		[SerializeField]
		private SplashScreenProgressBar _progressBar;

		private CompositeDisposable _subscriptions;

		private State _state;

		[AttributeUsage(AttributeTargets.Method)]
		protected sealed class HideAttribute : Attribute
		{
			public string TargetId
			{
				get;
				private set;
			}

			public HideAttribute(string targetId)
			{
				TargetId = targetId;
			}
		}

		[AttributeUsage(AttributeTargets.Field)]
		private sealed class HideTargetAttribute : PropertyAttribute
		{
			public string Id
			{
				get;
				private set;
			}

			public HideTargetAttribute(string id)
			{
				Id = id;
			}
		}

		/// <summary>
		/// Default hides the progress bar. HasProgressbar shows it and lets progress events update
		/// it.
		/// </summary>
		public enum State
		{
			Default,
			HasProgressbar
		}

		protected abstract ScreenType ScreenType { get; }

		protected abstract void Initialize(object context);

		public virtual void InitWithContext(object context)
		{
			ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
			// A screen of another type ignores the call completely and keeps its current alpha and
			// state.
			if (userInfo.CachedSplashScreenContext.ScreenType != ScreenType)
			{
				return;
			}
			_canvasGroup.alpha = 1f;
			_progressBar.Progress = 0f;
			// State is reset before the composite entries are read, so an int entry can still
			// switch it afterwards.
			SetState(State.Default);
			Initialize(context);
			// A context that is not composite ends the setup here, after Initialize.
			SplashScreenContext.CompositeSplashScreenContext compositeContext = Utils.GetFromContext<SplashScreenContext.CompositeSplashScreenContext>(context);
			if (compositeContext == null)
			{
				return;
			}
			foreach (ISplashScreenContext item in compositeContext)
			{
				SplashScreenContextMatcher.Match(item).IsMatch(delegate(SplashScreenContext<int> c)
				{
					InitWithContext(c.Value);
				}).IsMatch(delegate(SplashScreenContext<float> c)
				{
					InitWithContext(c.Value);
				})
					.IsMatch(delegate(SplashScreenContext<SplashScreen.OnLoadCommand> c)
				{
					InitWithContext(c.Value);
				});
			}
		}

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("SplashScreen.blendOut", OnBlendOut),
				CommandsStreams.Main.Subscribe<float>("AbstractSplashScreen.updateProgress", OnUpdateProgress)
			};
		}

		private void OnDisable()
		{
			_subscriptions.Dispose();
		}

		private void InitWithContext(int stateValue)
		{
			// The int maps to the enum: 0 is Default, 1 is HasProgressbar.
			SetState((State)stateValue);
		}

		private void InitWithContext(float progress)
		{
			_progressBar.Progress = progress;
		}

		private void InitWithContext(SplashScreen.OnLoadCommand command)
		{
			command.Command();
		}

		private void OnUpdateProgress(float progress)
		{
			// Stream progress is ignored in Default, while progress passed through the context
			// applies in either state.
			if (_state == State.HasProgressbar)
			{
				_progressBar.Progress = progress;
			}
		}

		protected virtual void OnBlendOut()
		{
			StartCoroutine(BlendOut(_fadeOutTime));
		}

		private void SetState(State state)
		{
			_state = state;
			_progressBar.gameObject.SetActive(_state == State.HasProgressbar);
		}

		private IEnumerator BlendOut(float fadeOutDuration)
		{
			float timer = fadeOutDuration;
			// Example: with 0.5 s, alpha reads 1 on the first frame and then falls by each frame's
			// time until the timer drops to 0 or below. With 0 the loop is skipped and the close
			// is posted at once.
			while (timer > 0f)
			{
				yield return null;
				_canvasGroup.alpha = timer / fadeOutDuration;
				timer -= Time.unscaledDeltaTime;
			}
			CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType);
		}
	}
}
