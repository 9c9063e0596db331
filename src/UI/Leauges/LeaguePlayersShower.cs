/*
 * Shows a window of up to five league rows around the current user, built from pooled
 * LeaguePlayerItem instances. It owns its own LeaguePlayersParser, created in Awake. While
 * enabled, it rebuilds every row whenever the parser's sorted list changes. Disabling drops the
 * subscription, and OnEnable does not rebuild, so changes made while disabled appear only with the
 * next change after re-enabling.
 */
namespace UI.Leauges
{
    using Assets.Scripts.Common;

    using UI.Screens.Common;

    using UnityEngine;

    using Yarx;
    using Yarx.Subjects;

    public class LeaguePlayersShower : MonoBehaviour
    {
        // Variables
        [SerializeField]
        private LeaguePlayerItem _leaugePlayerItem;

        [SerializeField]
        private RectTransform _leagueItemsParent;

        private LeaguePlayersParser _leaguePlayersParser;

        private MonoBehaviourPool<LeaguePlayerItem> _leaguePlayerItems;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            this._leaguePlayersParser = new LeaguePlayersParser();

            const int defaultCountCount = 4;
            this._leaguePlayerItems = new MonoBehaviourPool<LeaguePlayerItem>(this._leaugePlayerItem, this._leagueItemsParent, defaultCountCount);
        }

        private void OnEnable()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);

            this._subscriptions = new CompositeDisposable
            {
                this._leaguePlayersParser.SortedLeaguePlayers.Subscribe(this.OnLeaguePlayersUpdated)
            };
        }

        /// <summary>
        /// The command and the changed players are ignored, and every change rebuilds from the full
        /// list.
        /// </summary>
        private void OnLeaguePlayersUpdated(ReactiveListCommand command, LeaguePlayer[] players)
        {
            this.UpdateItems();
        }

        private void UpdateItems()
        {
            // All rows go back to the pool first, so rows left over from a longer previous list
            // disappear.
            this._leaguePlayerItems.ReleaseAll();

            ReactiveList<LeaguePlayer> items = this._leaguePlayersParser.SortedLeaguePlayers;
            const int itemsCount = 5;
            const int centerPlayerPosition = 3;

            ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
            int userId = userInfo.UserId.CurrentValue;
            LeaguePlayer userPlayer = items.Find(player => player.Uid == userId);
            // The user's 1-based place. When the user is not in the list it falls back to first
            // place, which shows the top of the table.
            int playerIndexInLeagues = userPlayer != null ? items.IndexOf(userPlayer) + 1 : 1;

            int playerIndex = playerIndexInLeagues - 1;

            // Starts two rows above the user so they sit in the third row, clamped at the top.
            // Example: the user at index 9 in a list of 10 gives downIndex 7 and upIndex min(12,
            // 10) = 10, so only indexes 7 to 9 are shown.
            int downIndex = Mathf.Max(playerIndex - (centerPlayerPosition - 1), 0);
            int upIndex = Mathf.Min(downIndex + itemsCount, items.Count);
            int itemIndex = 0;
            for (int i = downIndex; i < upIndex; i++)
            {
                LeaguePlayerItem item = this._leaguePlayerItems.Take();
                int leaguePosition = i + 1;
                // Every second row, the 2nd and 4th, gets the darker background.
                bool needDarkerColor = (itemIndex + 1) % 2 == 0;
                item.Initialize(items[i], leaguePosition, needDarkerColor);
                // Hierarchy order is set to match rank order.
                item.transform.SetSiblingIndex(itemIndex);

                itemIndex++;
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }
    }   
}
