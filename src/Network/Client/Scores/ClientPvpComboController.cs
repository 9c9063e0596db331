/*
 * Client-side combo tracker. It maps player ids to bot ids from the accept data, then listens to
 * "Connector.hit" and feeds hits by the local player in PVP mode into the shared combo logic.
 * Dispose ends the subscription.
 */
using System;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Subjects;

namespace Network.Client.Scores
{
    public class ClientPvpComboController : PvpComboController, IDisposable
    {
        private readonly string _playerId;
        private readonly GameMode _gameMode;
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        public ClientPvpComboController(AcceptData acceptData, GameMode gameMode)
        {
            _gameMode = gameMode;
            _playerId = acceptData.PlayerId;
            foreach (var player in acceptData.Players)
            {
                // Kill scoring uses this map to find the bot entry behind a target.
                StorageBotIds[player.Id] = player.BotId;
            }

            _subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged));
        }

        private void OnHpChanged(HpData hpData)
        {
            // Hits by other players and hits outside PVP are ignored.
            if (hpData.OwnerId != _playerId || _gameMode != GameMode.PVP)
            {
                return;
            }

            OnHit(hpData);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
