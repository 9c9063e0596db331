/*
 * Maps the daily PVP win count onto a row of win indicators. Show subscribes to the win-count
 * skill and to Mecanim events. Each count change picks the small or big layout, marks the won
 * slots and marks the next slot. A "PvpIndicatorsShown" event repeats the marking with the current
 * count. Hide and Dispose drop the subscriptions.
 */
namespace UI
{
    using ServerSide;
    using System;
    using UnityEngine;
    using Yarx;

    public class PvpWinsIndicatorsController : IDisposable
    {
        private const int SMALL_INDICATOR_MAX_WINS = 3;

        private readonly PvpWinsIndicator[] _winsIndicators;

        private CompositeDisposable _subscriptions;

        public PvpWinsIndicatorsController(GameObject[] winsIndicatorObjects)
        {
            this._winsIndicators = new PvpWinsIndicator[winsIndicatorObjects.Length];

            for (var i = 0; i < winsIndicatorObjects.Length; i++)
            {
                var winsIndicatorObject = winsIndicatorObjects[i];
                this._winsIndicators[i] = new PvpWinsIndicator(winsIndicatorObject);
            }
        }

        public void Show()
        {
            var userInfo = UserInfo.GetUserInfo();
            this._subscriptions = new CompositeDisposable
            {
                userInfo.GetSkill("PVP_DIALY_WINS").Subscribe(this.OnWinsChanged),
                CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent",
                                                                   this.OnEventReceived)
            };
        }

        private void OnEventReceived(string eventName, GameObject gameObject)
        {
            // The marks are applied again after this Mecanim event, with the count read fresh from
            // the user info.
            if (eventName == "PvpIndicatorsShown")
            {
                var winsCount = UserInfo.GetUserInfo().GetSkill("PVP_DIALY_WINS").CurrentValue;
                this.ShowWins(winsCount);
                this.ShowNextWin(winsCount);
            }
        }

        public void Hide()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        // IDisposable

        public void Dispose()
        {
            this.Hide();
        }

        // Private

        private void OnWinsChanged(int winsCount)
        {
            this.ShowSmallOrBigIndicator(winsCount);
            this.ShowWins(winsCount);
            this.ShowNextWin(winsCount);
        }

        private void ShowNextWin(int winsCount)
        {
            // Once every indicator is won, there is no next slot to mark.
            if (winsCount < this._winsIndicators.Length)
            {
                var nextIndicatorIndex = this.GetIndicatorIndex(winsCount, winsCount);
                this._winsIndicators[nextIndicatorIndex].ShowAsNextToWin();
            }
        }

        private void ShowWins(int winsCount)
        {
            for (var entityIndex = 0; entityIndex < winsCount; entityIndex++)
            {
                var winIndicatorIndex = this.GetIndicatorIndex(winsCount, entityIndex);

                // Counts above the array size give negative indices, which are skipped. Example:
                // with 5 indicators and 7 wins, indices 4 down to 0 are marked and -1 and -2 are
                // skipped.
                if (winIndicatorIndex >= 0 && winIndicatorIndex < this._winsIndicators.Length)
                {
                    this._winsIndicators[winIndicatorIndex].ShowAsWinned();
                }
            }
        }

        /// <summary>
        /// Slots fill from the highest used index downward. With fewer than 3 wins the count starts
        /// at 2; otherwise it starts at the last index. Example: with 5 indicators, 1 win marks
        /// index 2 and makes index 1 next, and 4 wins mark indices 4 to 1 and make 0 next.
        /// </summary>
        private int GetIndicatorIndex(int totalWins, int currentIndicatorIndex)
        {
            return ((totalWins < SMALL_INDICATOR_MAX_WINS 
                ? SMALL_INDICATOR_MAX_WINS - 1 
                : this._winsIndicators.Length - 1) - currentIndicatorIndex);
        }

        private void ShowSmallOrBigIndicator(int winsCount)
        {
            // Under 3 wins only indicators 0 to 2 are enabled. From 3 wins on, indicators 3 and
            // above are enabled, and 0 to 2 are left as they are.
            if (winsCount < 3)
            {
                for (var i = 0; i < Mathf.Min(this._winsIndicators.Length, 3); i++)
                {
                    this._winsIndicators[i].Enable();
                }

                for (var i = 3; i < this._winsIndicators.Length; i++)
                {
                    this._winsIndicators[i].Disable();
                }
            }
            else
            {
                for (var i = 3; i < this._winsIndicators.Length; i++)
                {
                    this._winsIndicators[i].Enable();
                }
            }
        }
    }
}
