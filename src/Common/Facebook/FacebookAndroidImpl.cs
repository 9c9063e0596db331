/*
 * Reports analytics events to the Facebook SDK: initialization, tutorial completion, level
 * milestones, checkout starts and purchases. Initialize hands the outcome to the resolve or reject
 * callback, and ActivateApp is called after a successful init and on each resume. ProcessPurchase
 * reads the user's registration time, payment count and level. It logs one purchase event for all
 * time, plus one for each day, week or month window since registration that the user is still
 * inside, then logs the purchase itself. Store prices arrive in micros and are turned into whole
 * currency units before sending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using MRGS;

namespace Common.Facebook
{
	public class FacebookAndroidImpl : IFacebookImpl
	{
		public void Initialize(Action<IFacebookImpl> resolve, Action<Exception> reject)
		{
			Debug.Log("FacebookAndroidImpl.Initialize( )");
			Debug.Log(Assets.Scripts.Common.Utils.F("Facebook.UnityFB.IsInitialized = {0}", FB.IsInitialized));
			// When the SDK is already up, resolve is called at once without calling FB.Init again.
			if (FB.IsInitialized)
			{
				FB.ActivateApp();
				resolve(this);
				return;
			}

			FB.Init(delegate ()
			{
				if (FB.IsInitialized)
				{
					FB.ActivateApp();
					resolve(this);
				}
				else
				{
					Debug.LogError("Couldn't Initialized Facebook!");
					reject(new Exception("Couldn't Initialized Facebook!"));
				}

				// This runs after both the success and the failure branch of the init callback.
				AndroidJNIHelper.debug = false;
			});
		}

		public void LogSpecialLevelReachedEvent(int level)
		{
			Debug.Log(Assets.Scripts.Common.Utils.F("FacebookAndroidImpl.LogSpecialLevelReachedEvent( {0} )", level));
			// Only levels that are keys in the map send a special event; other levels are skipped
			// without notice.
			if (FacebookUtils.LevelToEventMap.ContainsKey(level))
				FB.LogAppEvent(FacebookUtils.LevelToEventMap[level]);
		}

		public void LogCompletedTutorialEvent()
		{
			Debug.Log("FacebookAndroidImpl.LogCompletedTutorialEvent( )");
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["fb_success"] = 1;
			FB.LogAppEvent("fb_mobile_tutorial_completion", null, dict);
		}

		public void LogAchievedLevelEvent(int level)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["fb_level"] = level.ToString();
			FB.LogAppEvent("fb_mobile_level_achieved", null, dict);
			LogSpecialLevelReachedEvent(level);
		}

		public void LogInitiatedCheckoutEvent(string contentId, string contentType, int numItems, bool paymentInfoAvailable, string currency, float totalPrice)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["fb_content_id"] = contentId;
			dict["fb_content_type"] = contentType;
			dict["fb_num_items"] = numItems;
			// The flag is sent as 1 or 0 rather than as a bool.
			dict["fb_payment_info_available"] = paymentInfoAvailable ? 1 : 0;
			dict["fb_currency"] = currency;
			FB.LogAppEvent("fb_mobile_initiated_checkout", totalPrice, dict);
		}

		public void LogInitiatedCheckoutEvent(MRGSBankProduct product)
		{
			// Micros are divided by one million, so 4990000 becomes 4.99.
			float f = (float)product.PriceMicros / 1000000.0f;
			LogInitiatedCheckoutEvent(product.Sku, product.Title, 1, false, product.Currency, f);
		}

		public void LogPurchasedEvent(float purchaseAmount, string currency, int paymentNumber, int level, MRGSBankProduct product)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["PaymentNumber"] = paymentNumber;
			dict["Level"] = level;
			dict["Currency"] = currency;
			dict["fb_content_id"] = product.Sku;
			dict["fb_content_type"] = product.Title;
			FB.LogPurchase(purchaseAmount, currency, dict);
		}

		public void LogDailyPurchaseEvent(FacebookUtils.PeriodE period, int paymentNumber, int level, string currency, float valToSum)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["PaymentNumber"] = paymentNumber;
			dict["Level"] = level;
			dict["Currency"] = currency;

			FB.LogAppEvent(FacebookUtils.EventNames[period], valToSum, dict);
		}

		public void ProcessPurchase(MRGSBankProduct product)
		{
			var user = ServerSide.UserInfo.GetUserInfo();
			DateTime now = ServerSide.UserInfoComponents.TimeManager.Get().Now;
			DateTime regTime = Assets.Scripts.Common.Utils.CreateFromUnixTime(user.RegistrationTime.CurrentValue);
			TimeSpan regToNowDelta = now - regTime;
			// The number counts this purchase, so a user with three earlier payments sends 4.
			int paymentToSend = user.Bank.TotalPaymentsCount.CurrentValue + 1;
			int level = user.Level.CurrentValue;
			float usedMoney = (float)product.PriceMicros / 1000000.0f;

			List<FacebookUtils.PeriodE> toCalculate = new List<FacebookUtils.PeriodE>() { FacebookUtils.PeriodE.AllTime };
			// Example: a user registered 30 hours ago gets AllTime, Week and Month but not Day,
			// since 30 is not below 24.
			if (regToNowDelta.TotalHours < 24.0)
				toCalculate.Add(FacebookUtils.PeriodE.Day);
			if (regToNowDelta.TotalDays < 7.0)
				toCalculate.Add(FacebookUtils.PeriodE.Week);
			if (regToNowDelta.TotalDays < 28.0)
				toCalculate.Add(FacebookUtils.PeriodE.Month);

			foreach (FacebookUtils.PeriodE period in toCalculate)
			{
				LogDailyPurchaseEvent(period, paymentToSend, level, product.Currency, usedMoney);
			}
			LogPurchasedEvent(usedMoney, product.Currency, paymentToSend, level, product);
		}

		public void OnApplicationPause(bool paused)
		{
			// Only a resume, not a pause, re-activates the app with Facebook.
			if (paused)
				return;

			if (FB.IsInitialized)
			{
				FB.ActivateApp();
			}
		}
	}
}
