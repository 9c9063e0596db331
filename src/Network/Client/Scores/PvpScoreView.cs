/*
 * Keeps a PVP scoreboard in step with game events that arrive on the main command stream. Awake
 * builds an item pool and subscribes every handler, and OnDestroy disposes them. A content-load
 * message takes one pooled item per Blue player, keyed by id. Score updates, deaths, respawns and
 * disconnects then change those items and re-sort every used item by score, with dead or
 * disconnected players counted as zero. The view is shown only when a started game is in PVP mode,
 * and other code can read a player's score through EVENT_GET_PLAYER_SCORE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace Network.Client.Scores
{
    public class PvpScoreView : MonoBehaviour
    {
        /// <summary>
        /// Event that other code sends with a player id and a callback; the callback receives that
        /// player's current score.
        /// </summary>
        public const string EVENT_GET_PLAYER_SCORE = nameof(PvpScoreView) + ".getPlayerPlace";
        
        [SerializeField]
        private PvpScoreItem _scoreItem;
        [SerializeField]
        private RectTransform _scoreItemsParent;
        
        /// <summary>
        /// Maps a player id to its scoreboard item; it is filled on content load and only for
        /// Blue-group players.
        /// </summary>
        private readonly Dictionary<string, PvpScoreItem> _pvpScoreItems = new Dictionary<string, PvpScoreItem>();
        /// <summary>
        /// Reused sort buffer, so GetSortedItems returns the same list every time and callers must
        /// not keep it across calls.
        /// </summary>
        private readonly List<PvpScoreItem> _tempSortedItems = new List<PvpScoreItem>();
        /// <summary>
        /// Items of dead or disconnected players; GetPlayerOrder ranks them as if their score were
        /// zero.
        /// </summary>
        private readonly List<PvpScoreItem> _disabledPlayers = new List<PvpScoreItem>();

        private MonoBehaviourPool<PvpScoreItem> _scoreItems;

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _scoreItems = new MonoBehaviourPool<PvpScoreItem>(_scoreItem, _scoreItemsParent, 4);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PvpScoreUpdateData>("Connector.pvpScore", OnScoreUpdated),
                CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnAcceptData),
                CommandsStreams.Main.Subscribe<string, Action<int>>(EVENT_GET_PLAYER_SCORE, GetPlayerScore),
                CommandsStreams.Main.Subscribe<string>("Game.EventPlayerDisconnected", OnPlayerDropped),
                CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead),
                CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
                CommandsStreams.Main.Subscribe<Unit>("Unit.showAfk", OnShowAfk),
                CommandsStreams.Main.Subscribe<Unit>("Unit.hideAfk", OnHideAfk),
            };
        }

        /// <summary>
        /// An unknown id reports 0, the same value as a real score of zero.
        /// </summary>
        private void GetPlayerScore(string playerId, Action<int> setPlayerPlace)
        {
            PvpScoreItem playerPvpScoreItem = null;
            if (_pvpScoreItems.ContainsKey(playerId))
            {
                playerPvpScoreItem = _pvpScoreItems[playerId];
            }
            
            setPlayerPlace(playerPvpScoreItem != null ? playerPvpScoreItem.CurrentScore : 0);
        }

        private void OnStartGame(StartGameData gameData)
        {
            var isActive = gameData.GameMode == GameMode.PVP;
            gameObject.SetActive(isActive);
        }

        private void OnDestroy()
        {    
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnAcceptData(AcceptData acceptData)
        {
            foreach (AcceptData.Player player in acceptData.Players)
                if (player.Group == Groups.Blue)
                {
                    PvpScoreItem scoreItem = _scoreItems.Take();
                    bool isSelf = player.Id == acceptData.PlayerId;
                    scoreItem.Initialize(player.Country, player.Username, isSelf);
                    _pvpScoreItems[player.Id] = scoreItem;
                    // Other players' items go to the end of the parent's children, while the local
                    // player's item keeps the place the pool gave it until the first reorder.
                    if(!isSelf) scoreItem.transform.SetAsLastSibling();
                }
        }

        private void OnScoreUpdated(PvpScoreUpdateData scoreUpdate)
        {
            foreach (PvpScoreUpdateData.Score score in scoreUpdate.Scores)
            {
                // Scores for players without an item, such as non-Blue players, are ignored.
                if (!_pvpScoreItems.ContainsKey(score.PlayerId)) continue;
                _pvpScoreItems[score.PlayerId].UpdateScore(score.CurrentScore);
            }

            OrderItems();
        }

        private void OrderItems()
        {
            List<PvpScoreItem> items = GetSortedItems();
            // Sibling order and the displayed place both come from the sorted position, so the top
            // score gets index 0 and place 0.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].transform.SetSiblingIndex(i);
                items[i].SetPlace(i);
            }
        }

        private List<PvpScoreItem> GetSortedItems()
        {
            _tempSortedItems.Clear();
            // OrderByDescending is stable, so ties keep pool order; with A=5 but dead, B=3 and
            // C=0, in that pool order, the result is B, A, C.
            _tempSortedItems.AddRange(_scoreItems.UsedItems.OrderByDescending(GetPlayerOrder));
            return _tempSortedItems;
        }

        private void OnPlayerDropped(string playerID)
        {
            TogglePlayer(playerID, true);
        }

        private void OnDead(DeathData deathData)
        {
            TogglePlayer(deathData.PlayerId, true);
        }

        private void OnRespawn(RespawnData respawnData)
        {
            TogglePlayer(respawnData.PlayerId, false);
        }

        private void OnShowAfk(Unit unit)
        {
            SetAfk(unit.Id, true);
        }

        private void OnHideAfk(Unit unit)
        {
            SetAfk(unit.Id, false);
        }

        private void SetAfk(string playerID, bool state)
        {
            // Null or empty ids are skipped before the lookup, since a null dictionary key would
            // throw.
            if (!string.IsNullOrEmpty(playerID) && _pvpScoreItems.TryGetValue(playerID, out PvpScoreItem scoreItem))
                scoreItem.ToggleAfk(state);
        }

        private void TogglePlayer(string playerID, bool disabled)
        {
            if (_pvpScoreItems.TryGetValue(playerID, out PvpScoreItem scoreItem))
            {
                // The Contains check keeps an item in the list at most once, however many death or
                // disconnect events arrive.
                if (_disabledPlayers.Contains(scoreItem))
                {
                    if (!disabled) _disabledPlayers.Remove(scoreItem);
                }
                else if (disabled)
                    _disabledPlayers.Add(scoreItem);
                scoreItem.ToggleDeathState(disabled);
                OrderItems();
            }
        }

        private int GetPlayerOrder([NotNull] PvpScoreItem item)
        {
            int scoreMultiplier = _disabledPlayers.Contains(item) ? 0 : 1;
            return scoreMultiplier * item.CurrentScore;
        }
    }
}
