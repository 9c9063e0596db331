/*
 * Accumulates one player's match statistics as plain counters and per-id tallies, updated by
 * gameplay events. OnHit records damage taken from bots and the wave of a lethal hit. AddKill
 * sorts each kill into categories and then always updates the per-target tallies. The two
 * AddGrenadeStatistics overloads first open a record for each thrown grenade and then add damage
 * to the newest one. The dictionary properties hand out the live backing dictionaries, and Clone
 * copies every field into a new instance.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using static GamePlay.Grenade;
using Network.AI;
using Newtonsoft.Json;
using static ServerSide.UserInfo;
using UnityEngine.Profiling;

namespace Network.Client
{
	public class PlayerStatistics
	{
		private Dictionary<string, int> _killedPlayers = new Dictionary<string, int>();
		private Dictionary<int, int> _killedBots = new Dictionary<int, int>();
		private Dictionary<int, int> _weaponKills = new Dictionary<int, int>();
		private Dictionary<string, int> _moneySpent = new Dictionary<string, int>();
		private Dictionary<int, float> _weaponUsageTimes = new Dictionary<int, float>();
		private Dictionary<int, int> _usedItems = new Dictionary<int, int>();
		private Dictionary<int, int> _itemsDamage = new Dictionary<int, int>();
		private Dictionary<int, int> _combos = new Dictionary<int, int>();
		private Dictionary<int, int> _itemsCollected = new Dictionary<int, int>();
		private Dictionary<int, float> _receivedDamage = new Dictionary<int, float>();
		/// <summary>
		/// Keyed by a running grenade number taken from _grenadeIndex, starting at 1. The
		/// damage-factor overload of AddGrenadeStatistics only ever updates the newest entry.
		/// </summary>
		private Dictionary<int, GrenadeStatistics> _grenadesStatistics = new Dictionary<int, GrenadeStatistics>();
		/// <summary>
		/// Stays at zero until the first grenade is recorded, so key 0 never exists in
		/// _grenadesStatistics.
		/// </summary>
		private int _grenadeIndex;
		public string LastKillerId;
		public int LastKillerBotId = -1;
		public int LastPlayerWave = -1;
		public float DeathTime;
		public int TotalDamage;
		public int TotalCompanionDamage;
		public int TotalHeal;
		public int TotalReceivedDamage;
		public int KillsCount;
		public int CompanionsKillsCount;
		public int DeathCount;
		public int ResurrectsCount;
		public bool Leaved;
		public int ShotBodyParts;
		public int TotalExplosionKills;
		public int GrenadeKills;
		public int KillPoints;
		public int Wave;
		public int KilledBy;
		public int KillsWithBarrel;
		public int HeadshotKills;
		public int BloodyKills;
		public int KillsWithPsiPower;

		/// <summary>
		/// Returns the backing dictionary itself, so changes made by callers change the stored
		/// tallies; CalculateKillsCount writes through this property.
		/// </summary>
		public Dictionary<int, int> KilledBots
		{
			get { return _killedBots; }
		}

		public Dictionary<string, int> KilledPlayers
		{
			get { return _killedPlayers; }
		}

		public Dictionary<int, int> WeaponKills
		{
			get { return _weaponKills; }
		}

		public Dictionary<string, int> MoneySpent
		{
			get { return _moneySpent; }
		}

		public Dictionary<int, float> WeaponUsageTimes
		{
			get { return _weaponUsageTimes; }
		}

		public Dictionary<int, int> UsedItems
		{
			get { return _usedItems; }
		}

		public Dictionary<int, int> ItemsDamage
		{
			get { return _itemsDamage; }
		}

		public Dictionary<int, int> Combos
		{
			get { return _combos; }
		}

		public Dictionary<int, int> ItemsCollected
		{
			get { return _itemsCollected; }
		}

		public Dictionary<int, float> ReceivedDamageFrom
		{
			get { return _receivedDamage; }
		}

		/// <summary>
		/// Builds a new dictionary on every read, with grenade numbers as string keys and ToJson
		/// output as values. Changes to the result do not reach the stored records.
		/// </summary>
		public Dictionary<string, object> GrenadesStatistics
		{
			get { return _grenadesStatistics.ToDictionary(p => p.Key.ToString(), p => p.Value.ToJson()); }
		}

		public void OnHit(HpData hpData, Game game)
		{
			// A lethal hit (Health at or below zero) records the current wave index, whoever dealt
			// it.
			if (hpData.Health <= 0)
			{
				Wave = game.WavesManager.CurrentWaveIndex;
			}

			// Only attackers found in game.Players as Bot instances are tallied; damage from other
			// players or from unknown owners is not recorded.
			Bot bot = game.Players.Find(player => player.Id == hpData.OwnerId) as Bot;
			if (bot != null)
			{
				// Entries are keyed by the bot's description Id, not its player Id, so bots of the
				// same kind share one entry. For example, hits of 10 from two bots that both have
				// description Id 5 leave _receivedDamage[5] at 20.
				int enemyId = bot.Description.Id;
				if (hpData.Health <= 0)
				{
					KilledBy = enemyId;
				}

				if (_receivedDamage.ContainsKey(enemyId))
				{
					_receivedDamage[enemyId] += hpData.Damage;
				}
				else
				{
					_receivedDamage.Add(enemyId, hpData.Damage);
				}
			}
		}

		public void AddKill(Player killer, HpData hpData, Player target)
		{
			// A barrel kill counts only toward the explosion and barrel totals. It skips the
			// grenade, psi, headshot, bloody and weapon-kill tallies.
			if (HpDataExtensions.IsBarrelDamage(hpData))
			{
				TotalExplosionKills++;
				KillsWithBarrel++;
			}
			else
			{
				// A grenade kill also adds to TotalExplosionKills, so that total is the sum of the
				// barrel and grenade kills recorded here.
				if (hpData.DamageInfo.GrenadeType != TypeE.None)
				{
					TotalExplosionKills++;
					GrenadeKills++;
				}

				if (hpData.DamageInfo.Code == DamageTypeCode.PsiPower)
				{
					KillsWithPsiPower++;
				}

				if (hpData.HeadShot)
				{
					HeadshotKills++;
				}

				if (target.IsBloodyKill(hpData.Damage))
				{
					BloodyKills++;
				}

				CalculateWeaponKills(hpData.WeaponId);
			}

			// Runs for every kill, barrel or not. KillsCount itself is not changed by this method.
			CalculateKillsCount(killer, target);			
		}

		public void SpendMoney(List<MoneyCount> price)
		{
			foreach (MoneyCount money in price)
			{
				MoneySpent.AddValue(money.Code, money.Count.CurrentValue);
			}
		}

		public void AddWeaponUsage(int weapondId, float usageTime)
		{
			if (_weaponUsageTimes.ContainsKey(weapondId))
			{
				_weaponUsageTimes[weapondId] += usageTime;
			}
			else
			{
				_weaponUsageTimes.Add(weapondId, usageTime);
			}
		}

		public void CollectItem(int itemId)
		{
			if (!_itemsCollected.ContainsKey(itemId))
			{
				_itemsCollected[itemId] = 0;
			}
			_itemsCollected[itemId]++;
		}

		public void SetUsedItems(int itemId, int count)
		{
			// Overwrites instead of adding, so callers pass the running total; PsiPower does this
			// with its Used count.
			_usedItems[itemId] = count;
		}

		public void AddItemDamage(int itemId, int damage)
		{
			_itemsDamage.AddValue(itemId, damage);
		}

		private void CalculateWeaponKills(int weaponId)
		{
			if (!WeaponKills.ContainsKey(weaponId))
			{
				WeaponKills[weaponId] = 0;
			}

			WeaponKills[weaponId]++;
		}

		private void CalculateKillsCount(Player killer, Player target)
		{
			// Only bot targets get a per-kind entry in KilledBots. Every target, bot or not, is
			// counted in KilledPlayers under its player Id.
			if (target is Bot)
			{
				Bot targetBot = target as Bot;
				int targetBotId = targetBot.Description.Id;

				if (!KilledBots.ContainsKey(targetBotId))
				{
					KilledBots[targetBotId] = 0;
				}

				KilledBots[targetBotId]++;
			}

			KilledPlayers.AddValue(target.Id, 1);
		}

		public void AddGrenadeStatistics(GrenadeStatistics.AimingType aimingType, float aimingDuration)
		{
			// The pre-increment makes this record the newest, so later damage-factor calls attach
			// to this grenade.
			_grenadesStatistics[++_grenadeIndex] = new GrenadeStatistics(aimingType, aimingDuration);
		}

		public void AddGrenadeStatistics(float damageFactor)
		{
			GrenadeStatistics statistics;
			// If no grenade has been recorded yet, the damage factor is dropped.
			if (_grenadesStatistics.TryGetValue(_grenadeIndex, out statistics))
			{
				statistics.TotalDamageFactor += damageFactor;
			}
		}

		public PlayerStatistics Clone()
		{
			// Copies every public field, every private dictionary and the grenade counter. The
			// dictionaries are passed through Utils.Clone instead of being assigned by reference.
			PlayerStatistics stat = new PlayerStatistics
			{
				LastKillerId = this.LastKillerId,
				LastKillerBotId = this.LastKillerBotId,
				LastPlayerWave = this.LastPlayerWave,
				DeathTime = this.DeathTime,
				TotalDamage = this.TotalDamage,
				TotalCompanionDamage = this.TotalCompanionDamage,
				TotalHeal = this.TotalHeal,
				TotalReceivedDamage = this.TotalReceivedDamage,
				KillsCount = this.KillsCount,
				CompanionsKillsCount = this.CompanionsKillsCount,
				DeathCount = this.DeathCount,
				ResurrectsCount = this.ResurrectsCount,
				Leaved = this.Leaved,
				ShotBodyParts = this.ShotBodyParts,
				TotalExplosionKills = this.TotalExplosionKills,
				GrenadeKills = this.GrenadeKills,
				KillPoints = this.KillPoints,
				Wave = this.Wave,
				KilledBy = this.KilledBy,
				KillsWithBarrel = this.KillsWithBarrel,
				HeadshotKills = this.HeadshotKills,
				BloodyKills = this.BloodyKills,
				KillsWithPsiPower = this.KillsWithPsiPower,

				_killedPlayers = Utils.Clone(this._killedPlayers),
				_killedBots = Utils.Clone(this._killedBots),
				_weaponKills = Utils.Clone(this._weaponKills),
				_moneySpent = Utils.Clone(this._moneySpent),
				_weaponUsageTimes = Utils.Clone(this._weaponUsageTimes),
				_usedItems = Utils.Clone(this._usedItems),
				_itemsDamage = Utils.Clone(this._itemsDamage),
				_combos = Utils.Clone(this._combos),
				_itemsCollected = Utils.Clone(this._itemsCollected),
				_receivedDamage = Utils.Clone(this._receivedDamage),
				_grenadesStatistics = Utils.Clone(this._grenadesStatistics),
				_grenadeIndex = this._grenadeIndex,
			};
				
			return stat;
		}
	}
}
