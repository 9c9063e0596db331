/*
 * On enable, listens for the base-loaded command. If the user info holds base defence reward ids,
 * it sends a base defence loss command through the server command stream and empties the list.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Network
{
    public class SendingController: MonoBehaviour
    {
        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded),
            };
        }

        private void OnBaseLoaded(bool isFirstLoad)
        {
            HandleBaseDefenceLoss();
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void HandleBaseDefenceLoss()
        {
            var lossBaseRewardCount = UserInfo.GetUserInfo().BaseDefenceRewardsIds;
            // A null or empty list means there is nothing to send. Clearing the list after sending
            // keeps a later base load from sending it again.
            if (lossBaseRewardCount != null && lossBaseRewardCount.Count > 0)
            {
                GameCommandBase lossBaseReward = new GiveBaseDefenseLossCommand();
                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", lossBaseReward);
                lossBaseRewardCount.Clear();
            }
        }
    }
}
