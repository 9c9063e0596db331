/*
 * Builds the start settings for a balance autotest fight and sends them on the main command
 * stream. The constructor resolves the local game (a mission or a terror, by id) and assembles
 * game info with one player, or two in coop mode. It stores all of this as one bundle. StartGame
 * then sends that bundle with the callback.
 */
using System;
using Balance.Settings;
using ServerData;
using ServerSide;

namespace Balance
{
    public class AutotestGameCreator
    {
        private readonly BalanceAutotestStartSettings _startSettings;
        private readonly Action<Network.Game> _callback;

        /// <summary>
        /// Storage and user info are read once, here, so StartGame sends the settings as they were
        /// when the creator was built. LocalGame is assigned before CreateGameInfo runs because
        /// that method needs it.
        /// </summary>
        public AutotestGameCreator(AutotestGameSettings settings, Action<Network.Game> callback)
        {
            _callback = callback;
            var storage = ServerData.Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();

            LocalGame = GetLocalGame(storage, settings);
            _startSettings = new BalanceAutotestStartSettings
            {
                GameInfo = CreateGameInfo(userInfo, storage, settings, LocalGame),
                CompanionInfo = settings.CompanionSettigs.GetCompanionInfo(storage),
                FightIndex = settings.SelectedGame.FightIndex,
                LocalGame = LocalGame,
                IsPlayerUndead = settings.IsPlayerUndead,
                IsCoopMode = settings.IsCoopMode
            };
        }

        public ILocalGame LocalGame { get; private set; }

        public void StartGame()
        {
            // The callback is handed to the stream together with the command; this class never
            // calls it itself.
            CommandsStreams.Main.OnNext("Server.startBalanceBenchmark", _startSettings, _callback);
        }

        public static ILocalGame GetLocalGame(ServerData.Storage storage, AutotestGameSettings settings)
        {
            ILocalGame localGame;
            // Any game type other than Mission is looked up in Terrors.
            if (settings.SelectedGame.Type == SelectedGame.GameType.Mission)
            {
                localGame = storage.Missions[settings.SelectedGame.GameId];
            }
            else
            {
                localGame = storage.Terrors[settings.SelectedGame.GameId];
            }

            return localGame;
        }

        private static Network.GameInfo CreateGameInfo(UserInfo userInfo, ServerData.Storage storage, AutotestGameSettings settings, ILocalGame localGame)
        {
            var players = new System.Collections.Generic.List<Network.PlayerInfo>();
            var playerInfo = Network.PlayerInfo.CreatePlayerInfo(settings.PlayerSettings, userInfo, storage);
            players.Add(playerInfo);

            // In coop mode a second player is built from the same player settings and marked as an
            // ally, so the list holds two entries.
            if (settings.IsCoopMode)
            {
                playerInfo = Network.PlayerInfo.CreatePlayerInfo(settings.PlayerSettings, userInfo, storage);
                playerInfo.IsAlly = true;
                players.Add(playerInfo);
            }
            // The bot HP and damage multipliers are computed from the player's level and rating in
            // the settings.
            return new Network.GameInfo(Connector.LocalFightId, players, GameMode.Playing, localGame.GetId(), true)
            {
                BotHpMultiplier = localGame.GetBotHpMultiplier(settings.PlayerSettings.Level, settings.PlayerSettings.Rating),
                BotDamageMultiplier = localGame.GetBotDamageMultiplier(settings.PlayerSettings.Level, settings.PlayerSettings.Rating)
            };
        }
    }

}
