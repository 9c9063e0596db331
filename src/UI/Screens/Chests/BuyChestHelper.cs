/*
 * Sends chest purchase and open requests to the server and opens the chest screen right away,
 * without waiting for the reply. Each request is posted as a command on the main command stream.
 * Its success handler reads the reward log from the response and republishes it to the chest
 * screen, and its error handler turns off the flying rewards that ShowBoughtChest turned on.
 * Callers' callbacks run on both success and error, and in BuyChest and BuyChests also when the
 * user lacks the money and nothing is sent. OpenByVideo handles video opens, optionally tied to a
 * reward fight, and then uses the lighter opening animation screen.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using Network;
using static ServerData.Chests;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using ServerSide.Responces;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Helper class for working with buying of chests
    /// </summary>
    public static class BuyChestHelper
    {
        /// <summary>
        /// Buys chest for diamonds or opens by video
        /// </summary>
        /// <param name="chestInfo">Chest info</param>
        /// <param name="onResponse">Response callback</param>
        /// <param name="isEventChest">Chest is event</param>
        public static void BuyChest(this ChestInfo chestInfo, Action onResponse, bool isEventChest = false)
        {
            // Only an event chest whose open event is video goes to the video ad controller; a
            // video chest that is not an event chest falls through to the open or buy branches
            // below.
            bool isVideo = chestInfo.Chest.OpenByEvent == ServerData.Chests.OpenByEventE.video;
            if (isVideo && isEventChest)
            {
                Singleton<VideoAdController>.Instance.ShowVideo(chestInfo, onResponse);
                return;
            }
            // An available chest is opened with ChestOpenCommand and no money check; otherwise it
            // must be bought for its open price, and only if the user has enough of that currency.
            if (chestInfo.IsAvailable)
            {
                var command = new ChestOpenCommand(chestInfo.Chest.Id);
                command.OnSuccess += (data) =>
                {
                    onResponse.SafeInvoke();
                    OnSuccessBuyChest(data);
                };
                // On error the flying rewards switched on by ShowBoughtChest are switched off
                // again, and the callback still runs so the caller is not left waiting.
                command.OnError += (error) =>
                {
                    onResponse.SafeInvoke();
                    SwitchShowingRewards(false);
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                // The screen opens as soon as the command is posted, before any reply; the rewards
                // reach it later through OnSuccessBuyChest.
                ShowBoughtChest(chestInfo, false, isEventChest);
            }
            else
            {
                var price = chestInfo.Chest.OpenPrice;
                var count = new UserInfo.MoneyCount(price.Data.MoneyType.Code, price.Data.Money);
                if (UserInfo.GetUserInfo().CheckEnoughMoney(count))
                {
                    // Quantity 1 matches the single-price money check above.
                    var command = new ChestBuyCommand(chestInfo.Chest.Id, 1);
                    command.OnSuccess += (data) =>
                    {
                        onResponse.SafeInvoke();
                        OnSuccessBuyChest(data);
                    };
                    command.OnError += (error) =>
                    {
                        onResponse.SafeInvoke();
                        SwitchShowingRewards(false);
                    };
                    CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                    ShowBoughtChest(chestInfo, false, isEventChest);
                }
                else
                {
                    // Not enough money: no command is sent and no screen opens, but the callback
                    // still fires.
                    onResponse.SafeInvoke();
                }
            }
        }

        /// <summary>
        /// Open chest by video
        /// </summary>
        /// <param name="chestInfo">Chest info</param>
        /// <param name="successCallback">Success callback</param>
        /// <param name="failCallback">Fail callback</param>
        /// <param name="isEventChest">Chest is event</param>
        public static void OpenByVideo(
            ChestInfo chestInfo,
            System.Action successCallback,
            Action<string> failCallback,
            bool isEventChest = false, 
            string rewardFightId = null)
        {
            ChestEventCommand command;
            // A reward fight id switches to the subclass command that also carries that id.
            if (rewardFightId == null)
            {
                command = new ChestEventCommand(chestInfo.Chest.Id, "video");
            }
            else
            {
                command = new ChestEventByRewardCommand(chestInfo.Chest.Id, "video", rewardFightId);
            }
            
            command.OnSuccess += (data) =>
            {
                // Unlike the buy paths, rewards are published before the success callback runs.
                OnSuccessBuyChest(data);
                successCallback.SafeInvoke();
            };
            command.OnError += (err) =>
            {
                // The error text is handed to failCallback before flying rewards are turned off.
                failCallback.SafeInvoke(err);
                SwitchShowingRewards(false);
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            // A reward-fight open uses the light version, which opens the opening animation screen
            // instead of the full chest screen.
            ShowBoughtChest(chestInfo, false, isEventChest, rewardFightId != null);
        }

        /// <summary>
        /// Buys chests for diamonds
        /// </summary>
        /// <param name="chestInfo">Chest info</param>
        /// <param name="onResponse">Response callback</param>
        /// <param name="count">Chest count</param>
        /// <param name="fromCoopStore">From coop store</param>
        /// <param name="isEventChest">Chest is event</param>
        public static void BuyChests(this ChestInfo chestInfo, Action onResponse, int count, bool fromCoopStore = false, bool isEventChest = false)
        {
            var price = chestInfo.Chest.OpenPrice;
            // The total price is unit price times count, in the money type of the chest's open
            // price; for example 3 chests at 50 each are checked against 150.
            var countMoney = new UserInfo.MoneyCount(price.Data.MoneyType.Code, price.Data.Money * count);
            if (UserInfo.GetUserInfo().CheckEnoughMoney(countMoney))            
            {
                var command = new ChestBuyCommand(chestInfo.Chest.Id, count);
                command.OnSuccess += (data) =>
                {
                    onResponse.SafeInvoke();
                    OnSuccessBuyChest(data);
                };
                command.OnError += (error) =>
                {
                    onResponse.SafeInvoke();
                    SwitchShowingRewards(false);
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                // fromCoopStore is forwarded, so the screen opens with the caller's store
                // context.
                ShowBoughtChest(chestInfo, fromCoopStore, isEventChest);
            }
            else
            {
                // Not enough money for the whole batch: nothing is sent and no screen opens, only
                // the callback runs.
                onResponse.SafeInvoke();
            }
        }

        private static void OnSuccessBuyChest(Dictionary<string, object> data)
        {
            // The reward log is looked up under the bonusLog key and may be null; it is published
            // to the chest screen either way.
            var bonusLog = BonusLogInfo.TryGetBonusLogInfo("bonusLog", data);
            if (bonusLog != null)
            {
                const string PREMIUM_WEIGHT_USED = "premiumUsed";
                if (data.ContainsKey(PREMIUM_WEIGHT_USED))
                {
                    // The value is parsed from its string form, so both a number and a numeric
                    // string work; a non-numeric value makes int.Parse throw.
                    var premiumUsed = int.Parse(data[PREMIUM_WEIGHT_USED].ToString());
                    bonusLog.PremiumUsedCount = premiumUsed;
                }
            }

            // The message to the chest screen is not sent inline but from a coroutine started on
            // the DoOnMainThread singleton, with 1 passed to Utils.CreateEnumerator.
            Singleton<DoOnMainThread>.Instance.StartCoroutine(Utils.CreateEnumerator(() => 
                {
                    CommandsStreams.Main.OnNext("ChestScreen.OnRewardsReceived", bonusLog);
                }, 1));
        }

        /// <summary>
        /// Shows bought chest
        /// </summary>
        /// <param name="chest">Chest info</param>
        /// <param name="fromCoopStore">From coop store</param>
        /// <param name="isEventChest">Chest is event</param>
        public static void ShowBoughtChest(ChestInfo chest, bool fromCoopStore = false, bool isEventChest = false, bool lightVersion = false)
        {
            var screenContext = new ChestScreenContext(false, isEventChest, chest, fromCoopStore);

            // Any chest screen already open is closed first, so the new context replaces it.
            if (UIManager.GetOpenedScreens().Contains(ScreenType.ChestScreen))
            {
                UIManager.CloseScreen(ScreenType.ChestScreen);
            }

            // Flying rewards are enabled before the screen opens; the command error handlers
            // disable them again.
            SwitchShowingRewards(true);
            if (!lightVersion)
            {
                // The full chest screen is opened with true as the third argument, while the
                // animation screen below gets false.
                UIManager.OpenScreen(ScreenType.ChestScreen, screenContext, true);
            }
            else
            {
                UIManager.OpenScreen(ScreenType.OpenChestAnimScreen, screenContext, false);
            }
            
        }

        /// <summary>
        /// Switch showing rewards when opening screen
        /// </summary>
        /// <param name="on">Enable flag</param>
        public static void SwitchShowingRewards(bool on)
        {
            // The flag is only published on the main command stream under the
            // FlyingRewardsController message name; nothing else happens here.
            CommandsStreams.Main.OnNext("FlyingRewardsController.ShowFlyingRewards", on);
        }
    }
}
