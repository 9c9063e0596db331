/*
 * Terror reads a PvE terror record from a parsed dictionary and resolves its type, fraction and
 * mission ids through Storage, and its scene by name. As an ILocalGame it selects fights by the
 * user's CurrentTerrorFightIndex. It scales bot HP and damage by interpolating within the
 * TerrorType modifier bracket that contains the user's level, and reports psi potential limits
 * from that type. TerrorsOld reads a similar record with a single fight and a level range, and
 * only resolves its ids.
 */
namespace ServerData
{
	using Assets.Scripts.Common;
	using Network;
	using ServerSide.Responces;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class Terror : ContentEntity, ILocalGame
	{
		public Storage Storage;
		public readonly int Id;
		public readonly string Title;
		private readonly int _Type;
		private readonly int _Fraction;
		public readonly string Picture;
		private readonly string _Scene;
		public readonly string SceneKey;
		public List<Fight> Fights;
		public readonly int MinCnt;
		public readonly int MaxCnt;
		public readonly int LifeCnt;
		private readonly int _MissionRestriction;
		public readonly string LoadingPicture;
		public readonly bool LongCoopSearch;
		public readonly bool ProductionReady;
		private PlayerInfo _coopBot;

		public Terror(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			JsonUtils.GetValues g = new JsonUtils.GetValues(null, data);

			g.Get(out Id, "id", 0);
			Title = g.GetString("title", string.Empty).Replace(@"\n", "\n");
			g.Get(out _Type, "type", 0);
			g.Get(out _Fraction, "fraction", 0);
			Picture = g.GetString("picture", string.Empty).Replace(@"\n", "\n");
			g.Get(out _Scene, "scene", string.Empty);
			SceneKey = g.GetString("sceneKey", string.Empty).Replace(@"\n", "\n");
			Fights = InitArrayFights(storage, JsonUtils.GetList<object>(data, "fights"));
			g.Get(out MinCnt, "minCnt", 0);
			g.Get(out MaxCnt, "maxCnt", 0);
			g.Get(out LifeCnt, "lifeCnt", 0);
			g.Get(out _MissionRestriction, "missionRestriction", 0);
			LoadingPicture = g.GetString("loadingPicture", string.Empty).Replace(@"\n", "\n");
			g.Get(out LongCoopSearch, "longCoopSearch", false);
			g.Get(out ProductionReady, "productionReady", false);
		}

		public TerrorType Type { get { return GetFrom(Storage.TerrorTypes, _Type, "Type"); } }
		public Fractions Fraction { get { return GetFrom(Storage.Fractions, _Fraction, "Fraction"); } }
		/// <summary>
		/// Linear scan of Storage.Scenes by Name, returning the first match or null. Runs on every
		/// access.
		/// </summary>
		public Scene Scene { get
		{
			foreach (var pair in Storage.Scenes) {
				if (pair.Value.Name == _Scene) {
					return pair.Value;
				}
			}
			return null;
		}}
		public Mission MissionRestriction { get { return GetFrom(Storage.Missions, _MissionRestriction, "MissionRestriction");}}

		private List<Fight> InitArrayFights(Storage storage, List<object> data)
        {
            var arr = new List<Fight>();
            foreach(var elem in data)
            {
                arr.Add(new Fight(storage, elem as Dictionary<string, object>));
            }

            return arr;
        }

		public bool IsConsoleFight { get; set; }
		
		public PlayerInfo CoopBot
		{
			get { return _coopBot; }
		}
		public string FightId { get; set; }
		public BonusLogInfo Rewards { get; set; }

		/// <summary>
		/// Reads the fight through the global storage entry for this Id, not through this
		/// instance's Fights list.
		/// </summary>
		public Fight.Battle GetBattle(int fightIndex)
		{
			return ServerData.Storage.GetStorage().Terrors[Id].Fights[fightIndex].Data;
		}

		/// <summary>
		/// No bounds check: an index at or past Fights.Count throws.
		/// </summary>
		public Fight GetFight(ServerSide.UserInfo userInfo)
		{
			return Fights[GetCurrentFightIndex(userInfo)];
		}

		/// <summary>
		/// Clamps the user's index to the last fight. Example: 3 fights and index 5 give 2. With no
		/// fights the result is -1.
		/// </summary>
		public int GetNextFightIndex(ServerSide.UserInfo userInfo)
		{
			var n = GetCurrentFightIndex(userInfo);
			if (n >= Fights.Count)
			{
				n = Fights.Count - 1;
			}
			return n;
		}

		public int GetCurrentFightIndex(ServerSide.UserInfo userInfo)
		{
			return userInfo.CurrentTerrorFightIndex;
		}

		/// <summary>
		/// Returns null for an out-of-range index instead of throwing.
		/// </summary>
		public string GetScene(int fightIndex)
		{
			if (fightIndex < 0 || fightIndex >= Fights.Count)
			{
				return null;
			}
			return Fights[fightIndex].Data.Scene.Name;
		}

		public LocalGameType GetPveType()
		{
			return LocalGameType.Terror;
		}

		public int GetId()
		{
			return Id;
		}

		public int GetFightsCount()
		{
			return 1;
		}

		public string GetTitle()
		{
			return Title;
		}

		/// <summary>
		/// Uses the first modifier whose level bracket contains the user level; with no match the
		/// multiplier is 1. Both distances are floored at 1, and Mathf.Lerp clamps t to 0..1.
		/// Example: levels 10-20 with Hp 1.0-2.0 at level 15 gives t 5/10, so 1.5. At level 10, t
		/// is 1/10, so 1.1. A one-level bracket gives Hp.Max.
		/// </summary>
		public float GetBotHpMultiplier(int userLevel, int userRating)
		{
			var from = Type.Modifiers.Find(item => userLevel.InRange(item.Levels.Min, item.Levels.Max));
			if (from == null)
			{
				return 1f;
			}
			var left = Mathf.Max(1, userLevel - from.Levels.Min);
			var right = Mathf.Max(1, from.Levels.Max - from.Levels.Min);
			return Mathf.Lerp(from.Hp.Min, from.Hp.Max, left / (float) right);
		}

		/// <summary>
		/// Same bracket choice and interpolation as the HP multiplier, applied to the Damage range.
		/// </summary>
		public float GetBotDamageMultiplier(int userLevel, int userRating)
		{
			var from = Type.Modifiers.Find(item => userLevel.InRange(item.Levels.Min, item.Levels.Max));
			if (from == null)
			{
				return 1f;
			}
			var left = Mathf.Max(1, userLevel - from.Levels.Min);
			var right = Mathf.Max(1, from.Levels.Max - from.Levels.Min);
			return Mathf.Lerp(from.Damage.Min, from.Damage.Max, left / (float) right);
		}

		public Fractions GetFraction()
		{
			return Fraction;
		}

		public void InitCoopBot()
		{
		}
		/// <summary>
		/// CoopBot returns whatever was last stored here, and null before any call.
		/// </summary>
		public void SetCoopBot(PlayerInfo bot)
		{
			_coopBot = bot;
		}

		public int GetMinPsiPotentialEnemies(Fight.Battle battle)
		{
			return Type.PsiPotential.Min;
		}

		public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
		{
			return Type.PsiPotential.Max;
		}

		public float GetDuration()
		{
			return 1;
		}
	}

	/// <summary>
	/// Needs a "fight" dictionary and a level range where Terror has a list of fights. It exposes
	/// no ILocalGame behaviour.
	/// </summary>
	public class TerrorsOld : ContentEntity
	{
		public Storage Storage;
		public readonly int Id;
		public readonly String Title;
		private readonly int _Type;
		private readonly int _Fraction;
		public readonly String Picture;
		public readonly Int32 LevelMin;
		public readonly Int32 LevelMax;
		public readonly Fight Fight;
		public readonly Int32 MinCnt;
		public readonly Int32 MaxCnt;
		public readonly Int32 LifeCnt;
		private readonly int _MissionRestriction;
		public readonly String LoadingPicture;
		public readonly String LoadingDescription;
		public readonly bool LongCoopSearch;
		public readonly bool ProductionReady;

		public TerrorsOld(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			JsonUtils.GetValues g = new JsonUtils.GetValues(null, data);
			
			g.Get(out Id, "id", 0);
			Title = g.GetString("title", string.Empty).Replace(@"\n", "\n");
			g.Get(out _Type, "type", 0);
			g.Get(out _Fraction, "fraction", 0);
			Picture = g.GetString("picture", string.Empty).Replace(@"\n", "\n");
			g.Get(out LevelMin, "levelMin", 0);
			g.Get(out LevelMax, "levelMax", 0);
			Fight = new Fight(Storage, GetHash(data, "fight"));
			g.Get(out MinCnt, "minCnt", 0);
			g.Get(out MaxCnt, "maxCnt", 0);
			g.Get(out LifeCnt, "lifeCnt", 0);
			g.Get(out _MissionRestriction, "missionRestriction", 0);
			LoadingPicture = g.GetString("loadingPicture", string.Empty).Replace(@"\n", "\n");
			LoadingDescription = g.GetString("loadingDescription", string.Empty).Replace(@"\n", "\n");
			g.Get(out LongCoopSearch, "longCoopSearch", false);
			g.Get(out ProductionReady, "productionReady", false);
		}

		public TerrorType Type { get { return GetFrom(Storage.TerrorTypes, _Type, "Type");}}
		public Fractions Fraction { get { return GetFrom(Storage.Fractions, _Fraction, "Fraction");}}
		public Mission MissionRestriction { get { return GetFrom(Storage.Missions, _MissionRestriction, "MissionRestriction");}}
	}
}
