/*
 * Starts the MRGService session and keeps the MRGS user in step with the game's current user.
 * Subscribe listens to the auth server's UserInfo stream, and for each new UserInfo it switches to
 * that user's UserId stream. A valid id re-registers the MRGS user when it differs, then
 * authorizes it and replaces the Metric. Pause and resume map to onStop and onStart,
 * WhenOpenUdidReceived turns the device UDID callback into a promise, and Dispose releases both
 * subscriptions and the metric.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using MRGS;
using RSG;
using ServerSide;
using UnityEngine;
using MRGSDevice = MRGS.MRGSDevice;

namespace Tools.MRGS
{
	public class MrgsServiceController : IDisposable
	{
		/// <summary>
		/// Server data passed back by MRGService is ignored.
		/// </summary>
		private class LoadServerDataDelegate : IMRGSServerDataDelegate
		{
			public void loadServerDataDidFinished(string jsonString)
			{
			}
		}

		[UsedImplicitly]
		private class OpenUdidDelegate : MRGSDevice.IMRGSUDIDDelegate
		{
			private readonly Promise<string> _promise;

			public OpenUdidDelegate(Promise<string> promise)
			{
				_promise = promise;
			}

			/// <summary>
			/// Resolves the promise handed over by WhenOpenUdidReceived with the received UDID.
			/// </summary>
			public void onOpenUDIDReceived(string uuid)
			{
				_promise.Resolve(uuid);
			}
		}

		private IDisposable _userInfoSubscription;
		private IDisposable _userIdSubscription;
		private Metric _metric;

		public MrgsServiceController()
		{
			// The service is initialized with a delegate that discards server data and then
			// started. OnApplicationPause later stops and restarts it.
			MRGService.getInstance().init(new LoadServerDataDelegate(), "YOUR_MRGS_APP_ID", "YOUR_MRGS_SECRET_KEY");
			MRGService.getInstance().onStart();
		}

		public void Subscribe(AuthServer authServer)
		{
			_userInfoSubscription = authServer.UserInfo.Subscribe(OnUserInfoChanged);
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _userInfoSubscription);
			Utils.DisposeAndSetNull(ref _userIdSubscription);
			Utils.DisposeAndSetNull(ref _metric);
		}

		[UsedImplicitly]
		private void OnUserInfoChanged(ServerSide.UserInfo userInfo)
		{
			// The previous user's id subscription is dropped first, so only the current user's id
			// changes reach OnUserIdChanged. A null UserInfo leaves no id subscription.
			Utils.DisposeAndSetNull(ref _userIdSubscription);
			if(userInfo != null)
				_userIdSubscription = userInfo.UserId.Subscribe(OnUserIdChanged);
		}

		private void OnUserIdChanged(int userId)
		{
			// An id of -1 causes no registration, no authorization and no new metric.
			if (userId == -1)
			{
				return;
			}
			var userIdString = userId.ToString();

			var currentUser = MRGSUsers.getInstance().getCurrentUser();
			// Registration happens only when the MRGS current user is missing or differs. If the
			// current user is "42" and the new id is 42, only authorization runs.
			if (currentUser == null || currentUser.UserId == null || !currentUser.UserId.Equals(userIdString))
			{
				RegisterNewUser(userIdString);
			}

			AuthorizeUser(userIdString);
			Utils.Dispose(_metric);
			_metric = new Metric();
		}


		private void RegisterNewUser(string userId)
		{
			try
			{
				// All stored users are removed before registering, so one user remains. Exceptions
				// are logged, and AuthorizeUser still runs afterwards.
				MRGSUsers.getInstance().removeAllUsers();
				MRGSUsers.getInstance().registerUserWithId(userId);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		private void AuthorizeUser(string userId)
		{
			try
			{
				// A false result is logged rather than thrown.
				if (!MRGSUsers.getInstance().authorizeUserWithId(userId))
				{
					Debug.LogError("User not authorized");
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		[UsedImplicitly]
		public void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				MRGService.getInstance().onStop();
			}
			else
			{
				MRGService.getInstance().onStart();
			}
		}

		public Promise<string> WhenOpenUdidReceived()
		{
			// The promise resolves later, when the device callback delivers the UDID. Nothing here
			// rejects it.
			var promise = new Promise<string>();
			var udidDelegate = new OpenUdidDelegate(promise);
			MRGSDevice.getInstance().getOpenUDID(udidDelegate);
			return promise;
		}
	}
}
