/*
 * Server-side PVP scoring for one game layer. It subscribes to "Player.onHit" and ignores other
 * layers. When a Blue killer kills a bot, it awards kill points scaled by the killer's combo
 * modifier. It forwards every hit to its combo controller. Killers with changed scores are
 * collected until GetScoreUpdate builds the payload and clears the set. UpdateLogic drives combo
 * decay, and OnAddPlayer registers players who join later.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.AI;
using static Network.Server;
using UnityEngine;
using Yarx;

namespace Network.Client.Scores
{
    public class PvpScoreController : IDisposable, IUpdatable
    {
        private CompositeDisposable _subscriptions;

        private readonly PvpComboController _comboController;
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private readonly HashSet<Player> _shouldSendScoreUpdate = new HashSet<Player>();
        private readonly int _gameLayer;

        public PvpScoreController(Game game)
        {
            _gameLayer = game.Layer;
            _comboController = new PvpComboController(game);

            foreach (var player in game.Players)
            {
                _players[player.Id] = player;
            }

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<HpData, int>("Player.onHit", OnPlayerHit)
            };
        }

        private void OnPlayerHit(HpData hpData, int layer)
        {
            if (layer != _gameLayer)
            {
                return;
            }

            // Kill points are computed before the combo update, so a kill's own combo score does
            // not raise the modifier for that kill.
            if (hpData.Health <= 0 && _players.ContainsKey(hpData.OwnerId) && _players.ContainsKey(hpData.TargetId))
            {
                var owner = _players[hpData.OwnerId];
                var target = _players[hpData.TargetId];
                UpdateKillerScore(owner, target);
            }

            _comboController.OnHit(hpData);
        }

        private void MarkToSendScoreUpdate(Player killer)
        {
            // The HashSet means several kills between polls produce one entry per killer.
            var isLocallyControlled = killer != null && killer.CurrentGame.Layer == _gameLayer;
            if (isLocallyControlled && killer.Group == Groups.Blue)
            {
                _shouldSendScoreUpdate.Add(killer);
            }
        }

        private void UpdateKillerScore(Player killer, Player target)
        {
            // Only Blue-group killers on this controller's layer earn points.
            if (killer.Group != Groups.Blue || killer.GameLayer != _gameLayer)
            {
                return;
            }

            var isBot = target is Bot;

            if (isBot)
            {
                var bot = (Bot)target;
                var botData = bot.Description;
                var killerStatistics = killer.GetStatistics();
                var comboModifier = _comboController.GetComboModifier(killer.Id);
                // For example, a bot score of 15 gives 30 with the active modifier of 2, or 15
                // with the default.
                killerStatistics.KillPoints += Mathf.RoundToInt(botData.StorageBot.Score * comboModifier);
                MarkToSendScoreUpdate(killer);
            }
        }

        public bool HasUpdate()
        {
            return _shouldSendScoreUpdate.Count > 0;
        }

        public PvpScoreUpdateData GetScoreUpdate()
        {
            // The payload is built before the set is cleared, so no pending killer is lost.
            var scoreUpdate = PvpScoreUpdateData.Create(_shouldSendScoreUpdate);
            _shouldSendScoreUpdate.Clear();
            return scoreUpdate;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void UpdateLogic()
        {
            _comboController.UpdateLogic();
        }

        public void OnAddPlayer(Player player)
        {
            _players[player.Id] = player;
        }
    }
}
