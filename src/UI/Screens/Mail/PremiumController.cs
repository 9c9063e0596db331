using System;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Mail
{
    public static class PremiumController
    {
        /// <summary>
        /// True only with premium, when the bonus update time has passed or has never been set
        /// (DateTime.MinValue).
        /// </summary>
        public static bool ShouldShowDailyReward()
        {
            var userInfo =  ServerSide.UserInfo.GetUserInfo();
            var time = TimeManager.Get().Now;
        
            var premiumInfo = userInfo.PremiumInfo;
            var hasPremium = userInfo.HasPremium();

            if (hasPremium)
            {
                var updateTime = premiumInfo.DailyBonusUpdate.CurrentValue;
                var shouldShowDailyReward = time > updateTime ||
                                            updateTime == DateTime.MinValue;
            
                return shouldShowDailyReward;
            }

            return false;
        }
        
        /// <summary>
        /// Seconds until the next daily bonus. Returns float.MaxValue without premium and 0 when
        /// the bonus is already due.
        /// </summary>
        public static float GetRemainTimeToNewDailyBonus()
        {
            var userInfo =  ServerSide.UserInfo.GetUserInfo();

            if (!userInfo.HasPremium())
            {
                return float.MaxValue;
            }
                
            var time = TimeManager.Get().Now;
        
            var premiumInfo = userInfo.PremiumInfo;
            var updateTime = premiumInfo.DailyBonusUpdate.CurrentValue;

            if (updateTime > time)
            {
                return (float) updateTime.Subtract(time).TotalSeconds;
            }
                
            return 0;
        }

        public static void ReceiveDailyPremium()
        {
            var premiumDailyBonusGetCommand = new PremiumDailyBonusGetCommand
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", premiumDailyBonusGetCommand);
        }
    }
}
