/*
 * Loading screen with a progress bar and a download indicator, both driven by main-stream events
 * while it is enabled. InitWithContext resets alpha, hides both views, and reads an optional
 * starting progress from the context. After the frame ends it applies that value if it is above
 * zero. Progress sets the bar to that fraction of its parent's width, and download events show a
 * text with a value. Each screen-opened event switches the Canvas off and back on.
 */
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.SplashScreen
{
	[UiScreen(Type=ScreenType.AssetsLoadingScreen)]
	public class AssetsLoadingScreen : MonoBehaviour, IInitWithContext
	{
		/// <summary>
		/// This differs from AbstractSplashScreen.EVENT_UPDATE_PROGRESS, so the two screens listen
		/// to separate events.
		/// </summary>
		public const string EVENT_UPDATE_PROGRESS = "SplashScreen.updateProgress";

		public const string EVENT_UPDATE_DOWNLOADING = "SplashScreen.updateDownloading";

		public const string EVENT_BACK = "SplashScreen.eventBack";

		[SerializeField]
		private GameObject _progressRoot;

		[SerializeField]
		private RectTransform _progressBar;

		[SerializeField]
		private ProgressModelView _downloadingProgress;

		[SerializeField]
		private GameObject _background;

		private CompositeDisposable _subscriptions;

		private CanvasGroup _canvasGroup;

		private float _progress;

		private void Awake()
		{
			// Expects a CanvasGroup on the same object. No RequireComponent attribute ensures it.
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		public void InitWithContext(object context)
		{
			_canvasGroup.alpha = 1f;
			DisableAnimation();
			_progressRoot.SetActive(value: false);
			_downloadingProgress.gameObject.SetActive(value: false);
			_progress = 0f;
			// _progress stays 0 when the context carries no float, and the bar then stays hidden.
			Utils.GetFromContext(context, ref _progress);
			StartCoroutine(UpdatePprogressBar());
		}

		private IEnumerator UpdatePprogressBar()
		{
			yield return new WaitForEndOfFrame();
			// Zero or negative progress leaves the bar root hidden.
			if (_progress > 0f)
			{
				OnUpdateProgress(_progress);
			}
		}

		private void OnEnable()
		{
			DisableAnimation();
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened),
				CommandsStreams.Main.Subscribe<float>("SplashScreen.updateProgress", OnUpdateProgress),
				CommandsStreams.Main.Subscribe<string, float>("SplashScreen.updateDownloading", OnUpdateDownloading)
			};
			// The black background is hidden again on every enable.
			_background.SetActive(value: false);
		}

		private void DisableAnimation()
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetBool("NoAnimation", value: true);
			}
		}

		private void OnEventSetBlackBackground(bool value)
		{
			_background.SetActive(value);
		}

		private void OnScreenOpened(ScreenType screen)
		{
			GetComponent<Canvas>().enabled = false;
			GetComponent<Canvas>().enabled = true;
		}

		private void OnDisable()
		{
			_subscriptions.Dispose();
		}

		private void OnUpdateProgress(float value)
		{
			_progress = value;
			_progressRoot.SetActive(value: true);
			float width = (_progressBar.parent as RectTransform).rect.width;
			// Example: a parent 400 wide at progress 0.25 gives a bar 100 wide. Values above 1
			// make the bar wider than its parent.
			_progressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width * _progress);
		}

		private void OnUpdateDownloading(string text, float progress)
		{
			_downloadingProgress.gameObject.SetActive(value: true);
			_downloadingProgress.UpdateValue(text, progress);
		}
	}
}
