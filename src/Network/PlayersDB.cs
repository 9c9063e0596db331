/*
 * Keeps one player registry indexed in many ways: a set, an id map, an ordered list, and lists
 * split by player type, by bot or non-bot, by group, and by bots in or out of each group. Add and
 * Remove update every index together, and the set guards against duplicates, so the indices stay
 * in step only when changes go through these methods. The getters return the internal lists
 * themselves, so callers see later changes.
 */
using System.Collections.Generic;

using Network.AI;
using Network.Client;

namespace Network
{
	public class PlayersDB
	{
		/// <summary>
		/// Decides membership for Add and Remove; the other indices are touched only when this set
		/// agrees.
		/// </summary>
		private HashSet<Player> _playersSet = new HashSet<Player>();
		private List<Player> _players = new List<Player>();
		/// <summary>
		/// Keyed by Id; Add uses Dictionary.Add, so a second player object with an Id already
		/// present throws.
		/// </summary>
		private Dictionary<string, Player> _playersById = new Dictionary<string, Player>();
		private List<Bot> _botPlayers = new List<Bot>();
		private List<Player> _nonBotPlayers = new List<Player>();

		private List<Player> _enemyPlayers = new List<Player>();
		private List<Player> _allyPlayers = new List<Player>();
		private List<Player> _playerPlayers = new List<Player>();

		private List<Player> _groupNonePlayers = new List<Player>();
		private List<Player> _groupBluePlayers = new List<Player>();
		private List<Player> _groupRedPlayers = new List<Player>();

		private List<Bot> _groupNoneBots = new List<Bot>();
		private List<Bot> _groupBlueBots = new List<Bot>();
		private List<Bot> _groupRedBots = new List<Bot>();

		/// <summary>
		/// Each list holds the bots whose group differs from the named one. A Blue bot goes into
		/// not-Red and not-None, a Red bot into not-Blue and not-None, and any other bot into
		/// not-Blue and not-Red.
		/// </summary>
		private List<Bot> _groupNotNoneBots = new List<Bot>();
		private List<Bot> _groupNotBlueBots = new List<Bot>();
		private List<Bot> _groupNotRedBots = new List<Bot>();

		public PlayersDB(){}

		/// <summary>
		/// Ignores a player already in the set. Player-type entries go into _playerPlayers, Ally
		/// into _allyPlayers, and every other type into _enemyPlayers.
		/// </summary>
		public void Add(Player player)
		{
			if (_playersSet.Contains(player))
			{
				return;
			}

			_playersSet.Add(player);
			_playersById.Add(player.Id, player);

			switch (player.Type)
			{
				case Player.PlayerType.Player:
				{
					// Inserting at 0 puts Player-type entries ahead of all others in
					// GetAllPlayers, with the most recently added one first.
					_players.Insert(0, player);
					_playerPlayers.Add(player);
					break;
				}
				default:
				{
					_players.Add(player);
					switch (player.Type)
					{
						case Player.PlayerType.Ally:
						{
							_allyPlayers.Add(player);
							break;
						}
						default:
						{
							_enemyPlayers.Add(player);
							break;
						}
					}

					break;
				}
			}

			// Players that are not Bot instances fill _nonBotPlayers, which keeps GetAllBots and
			// GetAllNonBots disjoint.
			var bot = player as Bot;
			if (bot != null)
			{
				_botPlayers.Add(bot);
			}
			else
			{
				_nonBotPlayers.Add(player);
			}

            // Any group other than Blue or Red falls into the None lists.
            switch (player.Group)
			{
				case Groups.Blue:
				{
					_groupBluePlayers.Add(player);

					if (bot != null)
					{
						_groupBlueBots.Add(bot);
						
						_groupNotRedBots.Add(bot);
						_groupNotNoneBots.Add(bot);
					}

					break;
				}
				case Groups.Red:
				{
					_groupRedPlayers.Add(player);

					if (bot != null)
					{
						_groupRedBots.Add(bot);
						
						_groupNotBlueBots.Add(bot);
						_groupNotNoneBots.Add(bot);
					}

					break;
				}
				default:
				{
					_groupNonePlayers.Add(player);

					if (bot != null)
					{
						_groupNoneBots.Add(bot);

						_groupNotBlueBots.Add(bot);
						_groupNotRedBots.Add(bot);
					}

					break;
				}
			}
		}

		/// <summary>
		/// Mirrors Add using the player's current Type and Group, so both must be unchanged since
		/// Add for the right lists to be cleaned.
		/// </summary>
		public void Remove(Player player)
		{
			if (!_playersSet.Contains(player))
			{
				return;
			}

			_playersSet.Remove(player);
			_players.Remove(player);
			_playersById.Remove(player.Id);
			
			switch (player.Type)
			{
				case Player.PlayerType.Player:
				{
					_playerPlayers.Remove(player);
					break;
				}
				case Player.PlayerType.Ally:
				{
					_allyPlayers.Remove(player);
					break;
				}
				default:
				{
					_enemyPlayers.Remove(player);
					break;
				}
			}

			var bot = player as Bot;
			if (bot != null)
			{
				_botPlayers.Remove(bot);
			}
			else
			{
				_nonBotPlayers.Remove(player);
			}
			
            switch (player.Group)
            {
                case Groups.Blue:
                {
                    _groupBluePlayers.Remove(player);

                    if (bot != null)
                    {
                        _groupBlueBots.Remove(bot);
						
                        _groupNotRedBots.Remove(bot);
                        _groupNotNoneBots.Remove(bot);
                    }

                    break;
                }
                case Groups.Red:
                {
                    _groupRedPlayers.Remove(player);

                    if (bot != null)
                    {
                        _groupRedBots.Remove(bot);
						
                        _groupNotBlueBots.Remove(bot);
                        _groupNotNoneBots.Remove(bot);
                    }

                    break;
                }
                default:
                {
                    _groupNonePlayers.Remove(player);

                    if (bot != null)
                    {
                        _groupNoneBots.Remove(bot);

                        _groupNotBlueBots.Remove(bot);
                        _groupNotRedBots.Remove(bot);
                    }

                    break;
                }
            }
		}

		/// <summary>
		/// Unlinks each bot from the shared indices one at a time, then clears the bot-only lists
		/// in bulk; _nonBotPlayers is left alone because bots never enter it.
		/// </summary>
		public void RemoveAllBots()
		{
			// The loop only reads _botPlayers, so the cached count stays valid until the Clear at
			// the end.
			for (int i = 0, ibound = _botPlayers.Count; i < ibound; ++i)
			{
				var bot = _botPlayers[i];

				_playersSet.Remove(bot);
				_players.Remove(bot);
				_playersById.Remove(bot.Id);
				switch (bot.Type)
				{
					case Player.PlayerType.Player:
						{
							_playerPlayers.Remove(bot);
							break;
						}
					case Player.PlayerType.Ally:
						{
							_allyPlayers.Remove(bot);
							break;
						}
					default:
						{
							_enemyPlayers.Remove(bot);
							break;
						}
				}
				
				switch (bot.Group)
				{
					case Groups.Blue:
					{
                        _groupBluePlayers.Remove(bot);
                        break;
                    }
					case Groups.Red:
					{
                        _groupRedPlayers.Remove(bot);
                        break;
                    }
					default:
					{
						_groupNonePlayers.Remove(bot);
						break;
					}
				}
			}

			_groupBlueBots.Clear();
			_groupRedBots.Clear();
			_groupNoneBots.Clear();

			_groupNotBlueBots.Clear();
			_groupNotRedBots.Clear();
			_groupNotNoneBots.Clear();
			
			_botPlayers.Clear();
		}

		public bool Contains(Player player)
		{
			return _playersSet.Contains(player);
		}

		public bool ContainsById(string playerId)
		{
			return _playersById.ContainsKey(playerId);
		}

		/// <summary>
		/// Returns null for an unknown id; a null id makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public Player GetPlayerById(string id)
		{
			Player player = null;
			_playersById.TryGetValue(id, out player);
			return player;
		}

		public List<Player> GetAllPlayers()
		{
			return _players;
		}

		/// <summary>
		/// Returns null for any PlayerType other than Enemy, Ally or Player.
		/// </summary>
		public List<Player> GetPlayersByType(Player.PlayerType playerType)
		{
			switch (playerType)
			{
				case Player.PlayerType.Enemy:
				{
					return _enemyPlayers;
				}
				case Player.PlayerType.Ally:
				{
					return _allyPlayers;
				}
				case Player.PlayerType.Player:
				{
					return _playerPlayers;
				}
			}

		    return null;
		}

		/// <summary>
		/// Any group other than Blue or Red returns the None list, matching how Add files those
		/// players.
		/// </summary>
		public List<Player> GetPlayersByGroup(Groups groups)
		{
			switch (@groups)
			{
				case Groups.Blue:
				{
					return _groupBluePlayers;
				}
				case Groups.Red:
				{
					return _groupRedPlayers;
				}
				default:
				{
					return _groupNonePlayers;
				}
			}
		}

		public List<Bot> GetAllBots()
		{
			return _botPlayers;
		}

		public List<Bot> GetBotsByGroup(Groups groups)
		{
            switch (@groups)
            {
                case Groups.Blue:
                {
                    return _groupBlueBots;
                }
                case Groups.Red:
                {
                    return _groupRedBots;
                }
                default:
                {
                    return _groupNoneBots;
                }
            }
        }

		/// <summary>
		/// For example, GetBotsNotInGroup(Blue) returns the Red bots and the bots in neither Blue
		/// nor Red.
		/// </summary>
		public List<Bot> GetBotsNotInGroup(Groups groups)
		{
			switch (groups)
			{
				case Groups.Blue:
				{
					return _groupNotBlueBots;
				}
				case Groups.Red:
				{
					return _groupNotRedBots;
				}
				default:
				{
					return _groupNotNoneBots;
				}
			}
		}

		public List<Player> GetAllNonBots()
		{
			return _nonBotPlayers;
		}

		/// <summary>
		/// Returns the first bot in insertion order whose Alive is true, or null when there are no
		/// bots or none is alive.
		/// </summary>
		public Bot GetFirstAliveBot()
		{
			var bots = _botPlayers;
			Bot firstBot = null;
			for (int i = 0, ibound = bots.Count; i < ibound; ++i)
			{
				var bot = bots[i];
				if (bot.Alive)
				{
					firstBot = bot;
					break;
				}
			}

			return firstBot;
		}

		/// <summary>
		/// Scans only Player-type entries in the order they were added, not in the front-first
		/// order of _players; returns null when none is alive.
		/// </summary>
		public Player GetFirstAlivePlayer()
		{
			var players = _playerPlayers;
			Player firstPlayer = null;
			for (int i = 0, ibound = players.Count; i < ibound; ++i)
			{
				var player = players[i];
				if (player.Alive)
				{
					firstPlayer = player;
					break;
				}
			}

			return firstPlayer;
		}

		/// <summary>
		/// Empties every index, unlike RemoveAllBots, which takes out bots only.
		/// </summary>
		public void Clear()
		{
			_playersSet.Clear();
			_players.Clear();
			_playersById.Clear();
			_botPlayers.Clear();
			_nonBotPlayers.Clear();

			_enemyPlayers.Clear();
			_allyPlayers.Clear();
			_playerPlayers.Clear();

			_groupBluePlayers.Clear();
			_groupRedPlayers.Clear();
			_groupNonePlayers.Clear();

			_groupBlueBots.Clear();
			_groupRedBots.Clear();
			_groupNoneBots.Clear();

			_groupNotBlueBots.Clear();
			_groupNotRedBots.Clear();
			_groupNotNoneBots.Clear();
		}
	}
}
