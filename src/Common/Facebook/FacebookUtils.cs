using System;
using System.Collections.Generic;
using MRGS;
using UnityEngine;

namespace Common.Facebook
{
	/// <summary>
	/// Entry point for the Facebook events. The SDK is initialized on first use; events sent before
	/// it is ready are dropped with a log line.
	/// </summary>
	public static class FacebookUtils
	{
		public enum PeriodE
		{
			AllTime,
			Day,
			Week,
			Month
		}

		/// <summary>
		/// Levels that log an event of their own when reached; the code names none.
		/// </summary>
		public static readonly Dictionary<int, string> LevelToEventMap = new Dictionary<int, string>();

		/// <summary>
		/// Purchase sum events, one per period counted from registration.
		/// </summary>
		public static readonly Dictionary<PeriodE, string> EventNames = new Dictionary<PeriodE, string>
		{
			{ PeriodE.AllTime, "purchase_all_time" },
			{ PeriodE.Day, "purchase_first_day" },
			{ PeriodE.Week, "purchase_first_week" },
			{ PeriodE.Month, "purchase_first_month" }
		};

		private static IFacebookImpl _impl;
		private static bool _initializing;

		public static void LogCompletedTutorialEvent()
		{
			Run(impl => impl.LogCompletedTutorialEvent());
		}

		public static void LogAchievedLevelEvent(int level)
		{
			Run(impl => impl.LogAchievedLevelEvent(level));
		}

		public static void LogInitiatedCheckoutEvent(MRGSBankProduct product)
		{
			Run(impl => impl.LogInitiatedCheckoutEvent(product));
		}

		public static void ProcessPurchase(MRGSBankProduct product)
		{
			Run(impl => impl.ProcessPurchase(product));
		}

		private static void Run(Action<IFacebookImpl> action)
		{
			if (_impl != null)
			{
				action(_impl);
				return;
			}

			Debug.Log("FacebookUtils: Facebook is not initialized yet, the event is dropped");
			Initialize();
		}

		private static void Initialize()
		{
			if (_initializing)
				return;

			_initializing = true;
			new FacebookAndroidImpl().Initialize(impl => _impl = impl, exception =>
			{
				_initializing = false;
				Debug.LogError(exception);
			});
		}
	}
}
