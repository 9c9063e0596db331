/*
 * Plays the intro video as soon as the object is constructed, by opening the intro screen with
 * three callbacks that the screen calls back into. The device is kept from sleeping during
 * playback. A tutorial stat is recorded with 1 at start and with 1000 when the screen is ready to
 * close. Callers wait on WhenIntroFinished, whose promise the finish callback resolves.
 */
using System;
using RSG;
using ServerSide;
using ServerSide.Commands;
using Yarx;
using UI.Screens;
using UnityEngine;

namespace Network
{
	public class IntroMovieController : IDisposable
	{
		public const string STAT_IDENTIFIER = "introMovie";

		private const string VIDEO_CODE = "intro";

		private CompositeDisposable _subscriptions;
		private readonly Promise _promise;

		public IntroMovieController()
		{
			_promise = new Promise();
			var parameters = Assets.Scripts.Common.Utils.WrapToContext(new object[]
			{
				new IntroMovieScreen.OnFinishCallback(OnMovieFinished),
				new IntroMovieScreen.OnReadyForCloseCallback(OnIntroReadyForRemoving),
				new IntroMovieScreen.OnReadyCallback(OnMovieReadyToShow), VIDEO_CODE
			});
			UIManager.OpenScreen(ScreenType.IntroMovie, parameters, false);
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			SetTutorialStatCommand.Exec(STAT_IDENTIFIER, string.Empty, 1);
		}

		private void OnMovieReadyToShow()
		{
			// Reports the video start to the server. It then sets a black splash background before
			// blending the splash out.
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", MovieStatCommand.CreateStart(VIDEO_CODE));
			CommandsStreams.Main.OnNext<bool>("SplashScreen.EventSetBlackBackground", true);
			CommandsStreams.Main.OnNext("SplashScreen.blendOut");
		}

		private void OnIntroReadyForRemoving()
		{
			UIManager.CloseScreen(ScreenType.IntroMovie);
			// Undoes the NeverSleep setting made in the constructor.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			SetTutorialStatCommand.Exec(STAT_IDENTIFIER, string.Empty, 1000);
		}

		private void OnMovieFinished()
		{
			// Resolves only once; a repeated finish call leaves the settled promise alone.
			if (_promise.CurState != PromiseState.Resolved)
			{
				_promise.Resolve();
			}
		}

		public void Dispose()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public IPromise WhenIntroFinished()
		{
			return _promise;
		}
	}
}
