/*
 * Server-side watchdog for the phases a game goes through before play. SetState stores a state
 * with a timeout, and Update counts that timeout down while the server is active and the state is
 * neither Play nor Close. When it expires, ForceUpdate handles the current phase. If at least one
 * real player has reached that phase, the laggards are removed and the game is moved on. If none
 * has, the game is stopped.
 */
using System.Linq;
using Assets.Scripts.Common;
using Network.Client;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class ConnectController
	{
		/// <summary>
		/// These are counted down by GameTime.DeltaTime.
		/// </summary>
		public const float CONNECT_TIMEOUT = 40.0f;
		public const float LOADING_TIMEOUT = 80.0f;
		public const float RUN_TIMEOUT = 20.0f;
		private readonly Game _game;

		private ConnectState _state;
		private float _timeout;

		public ConnectController(Game game)
		{
			_game = game;
			SetState(ConnectState.Connecting, CONNECT_TIMEOUT);
		}

		public ConnectState State { get { return _state; } }

		public bool IsConnecting()
		{
			// LoadingAssets and ReadyWaiting also count as connecting; only Play and Close do not.
			return _state != ConnectState.Play && _state != ConnectState.Close;
		}

		/// <summary>
		/// Without a time the timeout is 0, so the new state expires on the next active Update.
		/// </summary>
		public void SetState(ConnectState state, float time = 0.0f)
		{
			Debug.Log(Utils.GetLogWithTime(Utils.F("Change connection state [{0}] -> [{1}]", _state, state)));
			_state = state;
			_timeout = time;
		}

		public void Update()
		{
			if (_state == ConnectState.Close || _state == ConnectState.Play || !NetworkServer.active)
			{
				return;
			}

			// The timeout is not reset here, so after a false ForceUpdate it stays at or below
			// zero and ForceUpdate runs on every Update until SetState is called.
			_timeout -= GameTime.DeltaTime;
			if (_timeout > 0)
			{
				return;
			}
			if (ForceUpdate())
			{
				Debug.LogError("Game Stoped");

				_game.Stop();
			}
		}

		/// <summary>
		/// States with no branch give false, so the game keeps running.
		/// </summary>
		public bool ForceUpdate()
		{
			var close = false;
			if (_state == ConnectState.Connecting)
			{
				close = RemoveConnectingPlayers();
			}
			else if (_state == ConnectState.LoadingAssets)
			{
				close = RemoveLoadingAssetsPlayers();
			}
			else if (_state == ConnectState.ReadyWaiting)
			{
				close = RemoveReadyWaitingPlayers();
			}
			Debug.Log(Utils.GetLogWithTime(
				Utils.F("Try to force update connection [{0}], need to close game {1}", _state, close)));
			return close;
		}

		private bool RemoveConnectingPlayers()
		{
			var players = _game.Players;
			// Only players of type Player count; others can't keep a game from closing.
			if (players.Exists(player => player.Type == Player.PlayerType.Player))
			{
				foreach (var playerInfo in _game.Info.Players)
				{
					if (IsNotConnected(playerInfo))
					{
						playerInfo.Disconnected = true;
						_game.Leave(playerInfo, !true);
					}
				}

				// Drops info entries whose UserId matches no connected player's Id, after each one
				// has been marked and passed to Leave.
				_game.Info.Players.RemoveAll(IsNotConnected);
				_game.SendWorld();
				Debug.Log(Utils.GetLogWithTime("Game " + _game.Info.FightId + " timeout on connecting"));
				return false;
			}
			return true;
		}

		private bool IsNotConnected(PlayerInfo playerInfo)
		{
			return _game.Players.All(player => player.Id != playerInfo.UserId);
		}

		private bool RemoveLoadingAssetsPlayers()
		{
			var players = _game.Players;
			var info = _game.Info;
			if (players.Exists(player => player.IsAssetBundlesLoaded && player.Type == Player.PlayerType.Player))
			{
				players.FindAll(player => !player.IsAssetBundlesLoaded && player.Type == Player.PlayerType.Player).ForEach(Remove);
				_game.SendWorldSecondStage();
				Debug.Log(Utils.GetLogWithTime("Game " + info.FightId + " timeout on loading assets"));
				return false;
			}
			return true;
		}

		private bool RemoveReadyWaitingPlayers()
		{
			var players = _game.Players;
			var info = _game.Info;
			if (players.Exists(player => player.IsReady && player.Type == Player.PlayerType.Player))
			{
				players.FindAll(player => !player.IsReady && player.Type == Player.PlayerType.Player).ForEach(Remove);
				_game.StartWithDelay();
				Debug.Log(Utils.GetLogWithTime("Game " + info.FightId + " timeout on running"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// The timeout error is sent first. A player without a connection gets only the message.
		/// </summary>
		private void Remove(Player player)
		{
			Debug.Log("Remove player " + player.Id + " connection " + player.Connection);
			player.Send(MsgType.Error, ErrorData.Create("errorTimeout"));
			if (player.Connection != null)
			{
				_game.Server.RemovePlayer(player.Connection);
				player.Connection.Disconnect();
			}
		}
	}
}
