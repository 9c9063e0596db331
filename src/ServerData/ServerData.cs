/*
 * Turns parsed JSON dictionaries into read-only content objects for units, fights, fractions,
 * audio files, base defence settings and base levels. Classes that hold a Storage store raw ids
 * and resolve them on each property read through Storage collections, so Storage must be filled
 * before those properties are used. Nested helper classes build lists from JSON arrays one item at
 * a time. Battle.SetWaves is the one runtime step. It rewrites the configured waves from server
 * data, using the scene's map points and the player's base level, and then merges repeated bots
 * into earlier waves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AmfData;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerData
{
	/// <summary>
	/// Unit definition read from one JSON object; only the fraction is kept as an id and resolved
	/// later.
	/// </summary>
	public class Units : ContentEntity
	{
		/// <summary>
		/// Shared content store used by the Fraction lookup; it is not copied, so changes to it
		/// show through.
		/// </summary>
		public Storage Storage;
		
		public readonly int Id;
		public readonly string Title;
		/// <summary>
		/// Raw fraction id; read it through Fraction, which looks it up in Storage.Fractions.
		/// </summary>
		private readonly int _Fraction;
		public readonly string Description;
		public readonly string Picture;
		public readonly string PrefabPath;
		public readonly string WeaponPrefab;
		public readonly string PsiCapsulePrefab;
		public readonly string Portrait;
		public readonly float PsiCapsulePicturePosX;
		public readonly float PsiCapsulePictureTop;
		public readonly bool Armored;
		public readonly int HealthAfterNonPsiDeath;
		public readonly bool CanHavePsiPotential;
		public readonly bool NotifyWhenAming;
		public readonly float LeadershipCoef;
		public readonly bool HideMinions;
		public readonly int MinLeadershipForAssault;
		public readonly int Order;
		
		/// <summary>
		/// Strings have the two-character sequence backslash-n turned into a real newline, so
		/// stored text "A\nB" becomes two lines; numeric and bool fields are not changed.
		/// </summary>
		public Units(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			jsonGetValues.Get(out Id, "id", default(int));
			Title = jsonGetValues.GetString("title").Replace("\\n", "\n");
			jsonGetValues.Get(out _Fraction, "fraction", default(int));
			Description = jsonGetValues.GetString("description").Replace("\\n", "\n");
			Picture = jsonGetValues.GetString("picture").Replace("\\n", "\n");
			PrefabPath = jsonGetValues.GetString("prefabPath").Replace("\\n", "\n");
			WeaponPrefab = jsonGetValues.GetString("weaponPrefab").Replace("\\n", "\n");
			PsiCapsulePrefab = jsonGetValues.GetString("psiCapsulePrefab").Replace("\\n", "\n");
			Portrait = jsonGetValues.GetString("portrait").Replace("\\n", "\n");
			jsonGetValues.Get(out PsiCapsulePicturePosX, "psiCapsulePicturePosX", default(float));
			jsonGetValues.Get(out PsiCapsulePictureTop, "psiCapsulePictureTop", default(float));
			jsonGetValues.Get(out Armored, "armored", default(bool));
			jsonGetValues.Get(out HealthAfterNonPsiDeath, "healthAfterNonPsiDeath", default(int));
			jsonGetValues.Get(out CanHavePsiPotential, "canHavePsiPotential", default(bool));
			jsonGetValues.Get(out NotifyWhenAming, "notifyWhenAming", default(bool));
			jsonGetValues.Get(out LeadershipCoef, "leadershipCoef", default(float));
			jsonGetValues.Get(out HideMinions, "hideMinions", default(bool));
			jsonGetValues.Get(out MinLeadershipForAssault, "minLeadershipForAssault", default(int));
			jsonGetValues.Get(out Order, "order", default(int));
		}
		
		/// <summary>
		/// Resolved on every read, with no caching, from Storage.Fractions by the stored id.
		/// </summary>
		public Fractions Fraction
		{
			get { return GetFrom<Fractions>(Storage.Fractions, _Fraction, "Fraction"); }
		}

		/// <summary>
		/// Prefers the psi capsule prefab when Utils.IsNonEmpty accepts it and otherwise falls back
		/// to PrefabPath, so units without a capsule use their normal prefab.
		/// </summary>
		public string GetBasePrefabPath()
		{
			return Utils.IsNonEmpty(PsiCapsulePrefab) ? PsiCapsulePrefab : PrefabPath;
		}

		public string GetPrefabPath()
		{
			return PrefabPath;
		}

		public string GetWeaponPath()
		{
			return WeaponPrefab;
		}
	}
	
	/// <summary>
	/// Wraps a Battle that is built from the same dictionary, so the battle keys sit at the top
	/// level of the fight's JSON and not in a nested object.
	/// </summary>
	public class Fight : ContentEntity
	{
		public Storage Storage;
		
		public readonly Battle Data;
		public Fight(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			Data = new Battle(storage, data);
		}

		/// <summary>
		/// View of a battle whose bot limit includes the override set by SetWaves.
		/// </summary>
		public interface IBattle
		{
			int MaxAllowedBots { get; }
		}
		public class Battle : ContentEntity, IBattle
		{
			/// <summary>
			/// Null until SetWaves finds the player's base level; after that it replaces
			/// MaxAllowedBots for IBattle readers.
			/// </summary>
			private int? _maxAllowedBots;
			public Storage Storage;
			
			private readonly string _Title;
			private readonly string _Description;
			public readonly string LoadingPicture;
			private readonly string _Scene;
			public readonly string SceneKey;
			public readonly int LevelMin;
			public readonly int LevelMax;
			public readonly string CamPoint;
			public readonly float Duration;
			/// <summary>
			/// Configured limit from JSON. Code that reads this field directly does not see the
			/// SetWaves override, which is only exposed through IBattle.
			/// </summary>
			public readonly int MaxAllowedBots;
			private readonly int _Bonus;
			private readonly int _BonusExp;
			public List<WeaponRecomendationItem> WeaponRecomendation;
			public readonly PsiEnemiesLimit PsiPotential;
			public readonly bool ProductionReady;
			public List<Wave> Waves;
			public List<Difficulty> CitadelDifficulty;
			public List<int> Preset;

			public Battle(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				
				var jsonGetValues = new JsonUtils.GetValues(null, data);
				
				// Title, description and scene are kept as codes and names and resolved by the
				// matching properties below.
				jsonGetValues.Get(out _Title, "title", string.Empty);
				jsonGetValues.Get(out _Description, "description", string.Empty);
				LoadingPicture = jsonGetValues.GetString("loadingPicture").Replace("\\n", "\n");
				jsonGetValues.Get(out _Scene, "scene", string.Empty);
				SceneKey = jsonGetValues.GetString("sceneKey").Replace("\\n", "\n");
				jsonGetValues.Get(out LevelMin, "levelMin", default(int));
				jsonGetValues.Get(out LevelMax, "levelMax", default(int));
				CamPoint = jsonGetValues.GetString("camPoint").Replace("\\n", "\n");
				jsonGetValues.Get(out Duration, "duration", default(float));
				jsonGetValues.Get(out MaxAllowedBots, "maxAllowedBots", default(int));
				jsonGetValues.Get(out _Bonus, "bonus", default(int));
				jsonGetValues.Get(out _BonusExp, "bonusExp", default(int));

				var weaponKinds = JsonUtils.GetList<object>(data, "weaponRecomendation");
				WeaponRecomendation = InitArrayWeaponRecomendation(storage, weaponKinds);

				// psiPotential is a nested object; its min and max feed MinPsiPotentialEnemies and
				// MaxPsiPotentialEnemies.
				PsiPotential = new PsiEnemiesLimit(storage, GetHash(data, "psiPotential"));
				jsonGetValues.Get(out ProductionReady, "productionReady", default(bool));
				Waves = InitArrayWaves(storage, JsonUtils.GetList<object>(data, "waves"));
				CitadelDifficulty = InitArrayCitadelDifficulty(storage, JsonUtils.GetList<object>(data, "citadelDifficulty"));
				Preset = InitArrayPreset(JsonUtils.GetList<object>(data, "preset"));
			}

			public string GetSceneKey()
			{
				return SceneKey;
			}

			/// <summary>
			/// Explicit implementation, so only callers holding an IBattle get the base-level limit
			/// when one was set.
			/// </summary>
			int IBattle.MaxAllowedBots
			{
				get { return _maxAllowedBots ?? MaxAllowedBots; }
			}

			public int MinPsiPotentialEnemies
			{
				get { return PsiPotential.Min; }
			}

			public int MaxPsiPotentialEnemies
			{
				get { return PsiPotential.Max; }
			}

			/// <summary>
			/// Replaces wave bots with server-chosen ones. Keys of data are 1-based wave numbers
			/// and values are CMixArray bot descriptions. The scene's map points decide where each
			/// bot may appear, and the base-level squad sizes cap each wave. Scene must resolve to
			/// a stored scene, because Scene.Info is read without a null check.
			/// </summary>
			public void SetWaves(Dictionary<string, object> data)
			{
				var sceneInfo = JsonUtils.DeserializeAlwaysDict(Scene.Info);
				// Only the first entry of the scene info is used; First throws if the scene info
				// holds no entries.
				var firstItem = sceneInfo.Values.First() as Dictionary<string, object>;
				var mapPoints = JsonUtils.JsonGet<List<object>>("mapPoints", firstItem);
				// Maps a bot id to every map point id that lists it, so a bot named by two points
				// gets both ids.
				var activePoints = new Dictionary<int, List<string>>();
				foreach (Dictionary<string, object> mapPoint in mapPoints)
				{
					// Point ids are turned into strings because wave ActivePoints hold strings.
					var placeId = JsonUtils.JsonGetInt("id", mapPoint).ToString();
					var botsIds = JsonUtils.JsonGet<List<object>>("bots", mapPoint);
					foreach (var botIdObj in botsIds)
					{
						var botId = Convert.ToInt32(botIdObj);
						if (!activePoints.ContainsKey(botId))
						{
							activePoints[botId] = new List<string>();
						}
						activePoints[botId].Add(placeId);
					}
				}

				// The player's current base level picks the BaseLevels row. If no row matches, the
				// method logs and returns before any wave is changed and before the bot limit is
				// overridden.
				var baseLevel = UserInfo.GetUserInfo().BaseLevel.CurrentValue;
				var baseLevelInfo = Storage.BaseLevels.Values.FirstOrDefault(bl => bl.Level == baseLevel);
				if (baseLevelInfo == null)
				{
					Debug.LogErrorFormat("Base level {0} not found in settings", baseLevel);
					return;
				}

				_maxAllowedBots = baseLevelInfo.MaxEnemies;
				// Distinct with UnitComparer keeps the first squad per base unit, and the result
				// maps bot id to squad size; SetBots uses it as each wave's MaxBots.
				var unitsCapacity = baseLevelInfo.Squads.Distinct(new UnitComparer()).ToDictionary(u => u.Id.BotId.Id, u => u.Size);

				foreach (var kvp in data)
				{
					// Wave numbers outside the list are clamped. With 3 waves, key "5" goes to
					// index 2 and key "0" goes to index 0, so two keys can write into the same
					// wave and the later one wins.
					var number = Mathf.Clamp(Convert.ToInt32(kvp.Key), 1, Waves.Count) - 1;
					var wave = Waves[number];
					// The value must be a CMixArray; any other type becomes null and SetBots then
					// fails reading Dynamic.
					wave.SetBots(kvp.Value as CMixArray, unitsCapacity);
					wave.ActivePoints.Clear();
					// Active points become the map points of the wave's bots. A bot that no map
					// point lists makes the lookup throw.
					wave.ActivePoints.AddRange(wave.Bots.SelectMany(b => activePoints[b.Bot.Id]));
				}
				// Merges forward in order, each wave taking repeated bots from the next. With A×2,
				// A×3, A×4, step one gives wave 0 A×5 and empties wave 1, and step two finds no A
				// in wave 1, so wave 2 keeps A×4.
				for (int i = 1, count = Waves.Count; i < count; i++)
				{
					Waves[i-1].Combine(Waves[i]);
				}
			}

			/// <summary>
			/// Linear search of Storage.Phrases by code; returns the first match in enumeration
			/// order, or null when none matches.
			/// </summary>
			public Phrases Title
			{
				get
				{
					foreach (var kvp in Storage.Phrases)
					{
						if (kvp.Value.Code != _Title)
						{
							continue;
						}
						return kvp.Value;
					}

					return null;
				}
			}

			public Phrases Description
			{
				get
				{
					foreach (var kvp in Storage.Phrases)
					{
						if (kvp.Value.Code != _Description)
						{
							continue;
						}
						return kvp.Value;
					}

					return null;
				}
			}

			/// <summary>
			/// Matches by scene name; null when no stored scene has that name.
			/// </summary>
			public Scene Scene
			{
				get
				{
					foreach (var kvp in Storage.Scenes)
					{
						if (kvp.Value.Name != _Scene)
						{
							continue;
						}
						return kvp.Value;
					}

					return null;
				}
			}

			public Bonuses Bonus
			{
				get { return GetFrom<Bonuses>(Storage.Bonuses, _Bonus, "Bonus"); }
			}

			public Bonuses BonusExp
			{
				get { return GetFrom<Bonuses>(Storage.Bonuses, _BonusExp, "BonusExp"); }
			}
			
			/// <summary>
			/// Items that are not dictionaries reach the constructor as null because of the as
			/// cast.
			/// </summary>
			private List<WeaponRecomendationItem> InitArrayWeaponRecomendation(Storage storage, List<object> data)
			{
				var list = new List<WeaponRecomendationItem>();
				foreach (var item in data)
				{
					list.Add(new WeaponRecomendationItem(storage, item as Dictionary<string, object>));
				}
				return list;
			}

			private List<Difficulty> InitArrayCitadelDifficulty(Storage storage, List<object> data)
			{
				var list = new List<Difficulty>();
				foreach (var item in data)
				{
					list.Add(new Difficulty(storage, item as Dictionary<string, object>));
				}
				return list;
			}

			/// <summary>
			/// Each element goes through JsonUtils.CastToInt, so numbers stored as other numeric
			/// types still end up as int.
			/// </summary>
			private List<int> InitArrayPreset(List<object> data)
			{
				var list = new List<int>();
				foreach (var item in data)
				{
					list.Add(JsonUtils.CastToInt(item));
				}
				return list;
			}

			private List<Wave> InitArrayWaves(Storage storage, List<object> data)
			{
				var list = new List<Wave>();
				foreach (var item in data)
				{
					list.Add(new Wave(storage, item as Dictionary<string, object>));
				}
				return list;
			}

			/// <summary>
			/// Treats two squads as equal when their resolved base units are equal. Every
			/// comparison resolves Id again through Storage.
			/// </summary>
			private sealed class UnitComparer : IEqualityComparer<BaseLevels.Unit>
			{
				public bool Equals(BaseLevels.Unit x, BaseLevels.Unit y)
				{
					return x.Id.Equals(y.Id);
				}

				public int GetHashCode(BaseLevels.Unit obj)
				{
					return obj.Id.GetHashCode();
				}
			}

			/// <summary>
			/// One spawn wave. Its bot list and active points are mutable so SetWaves and Combine
			/// can rewrite them after loading.
			/// </summary>
			public class Wave : ContentEntity, IWave
			{
				/// <summary>
				/// Set by SetBots from the squad size and read by IWave.MaxBots in place of the
				/// configured MaxBots.
				/// </summary>
				private int? _maxBots;
				public Storage Storage;

				/// <summary>
				/// The reference is readonly but the contents are not; SetWaves clears and refills
				/// this list.
				/// </summary>
				public readonly List<string> ActivePoints;
				public List<BotsBot> Bots;
				public readonly float StartDelay;
				public readonly float SpawnDelay;
				public readonly float SpawnRangeMin;
				public readonly float SpawnRangeMax;
				public readonly bool Ally;
				public readonly bool WaitDeathAllPrevBots;
				public readonly int MaxBots;
				public readonly List<string> UnlockedPoints;
				private readonly int _BaseUnitType;
				private readonly int _BaseLevel;

				public Wave(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					
					var jsonGetValues = new JsonUtils.GetValues(null, data);
					
					// A missing key yields an empty list, and every item is stored as its ToString
					// text.
					ActivePoints = JsonUtils.JsonGetAlways("activePoints", data, new List<object>())
						.ConvertAll<string>(item => item.ToString());
					Bots = InitArrayBots(storage, JsonUtils.GetList<object>(data, "bots"));
					jsonGetValues.Get(out StartDelay, "startDelay", default(float));
					jsonGetValues.Get(out SpawnDelay, "spawnDelay", default(float));
					jsonGetValues.Get(out SpawnRangeMin, "spawnRangeMin", default(float));
					jsonGetValues.Get(out SpawnRangeMax, "spawnRangeMax", default(float));
					jsonGetValues.Get(out Ally, "ally", default(bool));
					jsonGetValues.Get(out WaitDeathAllPrevBots, "waitDeathAllPrevBots", default(bool));
					jsonGetValues.Get(out MaxBots, "maxBots", default(int));
					UnlockedPoints = JsonUtils.JsonGetAlways("unlockedPoints", data, new List<object>())
						.ConvertAll<string>(item => item.ToString());
					jsonGetValues.Get(out _BaseUnitType, "baseUnitType", default(int));
					jsonGetValues.Get(out _BaseLevel, "baseLevel", default(int));
				}

				/// <summary>
				/// Returns the SetBots cap when there is one, otherwise the configured maxBots.
				/// </summary>
				int IWave.MaxBots
				{
					get { return _maxBots ?? MaxBots; }
				}

				float IWave.StartDelay
				{
					get { return StartDelay; }
				}

				float IWave.SpawnDelay
				{
					get { return SpawnDelay; }
				}

				float IWave.SpawnRangeMin
				{
					get { return SpawnRangeMin; }
				}

				float IWave.SpawnRangeMax
				{
					get { return SpawnRangeMax; }
				}

				List<BotsBot> IWave.Bots
				{
					get { return Bots; }
				}

				List<string> IWave.ActivePoints
				{
					get { return ActivePoints; }
				}

				List<string> IWave.UnlockedPoints
				{
					get { return UnlockedPoints; }
				}

				bool IWave.WaitDeathAllPrevBots
				{
					get { return WaitDeathAllPrevBots; }
				}

				/// <summary>
				/// Empties the wave first, so an empty server entry leaves the wave with no bots.
				/// Otherwise it holds exactly one bot whose cap is that bot's squad size.
				/// </summary>
				public void SetBots(CMixArray botsData, Dictionary<int, int> unitsCapacity)
				{
					Bots.Clear();
					if (botsData.Dynamic.Count <= 0) return;
					
					var botInfo = new BotsBot(Storage, botsData);
					Bots.Add(botInfo);
					// The dictionary indexer throws if the bot is not in the player's base-level
					// squads.
					_maxBots = unitsCapacity[botInfo.Bot.Id];
				}

				/// <summary>
				/// Moves bots that both waves share out of other and into this wave with summed
				/// counts; bots found only in other stay there.
				/// </summary>
				public void Combine(Wave other)
				{
					// Walks backwards so RemoveAt does not shift entries that have not been
					// visited yet.
					for (int i = other.Bots.Count - 1; i >= 0; i--)
					{
						var otherBot = other.Bots[i];
						var thisBot = Bots.Find(bot => bot.Bot.Id == otherBot.Bot.Id);
						if (thisBot == null)
							continue;

						other.Bots.RemoveAt(i);
						// The merged bot copies this wave's modifiers and NotBlockWave and drops
						// the other wave's, then is appended at the end, so bot order changes.
						var newBot = new BotsBot(thisBot, thisBot.Count + otherBot.Count);
						Bots.Remove(thisBot);
						Bots.Add(newBot);
					}
				}

				public BaseUnitTypes BaseUnitType
				{
					get { return GetFrom<BaseUnitTypes>(Storage.BaseUnitTypes, _BaseUnitType, "BaseUnitType"); }
				}

				/// <summary>
				/// Linear search by level number; null when no row has that level.
				/// </summary>
				public BaseLevels BaseLevel
				{
					get
					{
						foreach (var kvp in Storage.BaseLevels)
						{
							if (kvp.Value.Level != _BaseLevel)
							{
								continue;
							}
							return kvp.Value;
						}

						return null;
					}
				}
				
				private List<BotsBot> InitArrayBots(Storage storage, List<object> data)
				{
					var list = new List<BotsBot>();
					foreach (var item in data)
					{
						list.Add(new BotsBot(storage, item as Dictionary<string, object>));
					}
					return list;
				}

				/// <summary>
				/// One bot entry of a wave: the bot id, its count and hp/damage multipliers.
				/// </summary>
				public class BotsBot : ContentEntity
				{
					public Storage Storage;

					private readonly int _Bot;
					public readonly int Count;
					public readonly bool NotBlockWave;
					/// <summary>
					/// These initializers run before every constructor body, so the multipliers
					/// stay at 1.0 unless a constructor assigns them.
					/// </summary>
					private readonly float _hpModificator = 1.0f;
					private readonly float _damageModificator = 1.0f;

					/// <summary>
					/// Copies every field except the count, which is replaced; Combine uses it to
					/// build summed entries.
					/// </summary>
					public BotsBot(BotsBot other, int count)
					{
						Storage = other.Storage;
						_Bot = other._Bot;
						Count = count;
						_damageModificator = other._damageModificator;
						_hpModificator = other._hpModificator;
						NotBlockWave = other.NotBlockWave;
					}
					
					/// <summary>
					/// Builds a bot from server data. unitId selects a base unit whose bot id is
					/// stored, and level selects the matching level band of that unit.
					/// </summary>
					public BotsBot(Storage storage, CMixArray data)
					{
						Storage = storage;

						var botType = Convert.ToInt32(data["unitId"]);
						var count = Convert.ToInt32(data["count"]);
						var level = Convert.ToInt32(data["level"]);
						
						var baseUnit = Storage.BaseUnits[botType];
						_Bot = baseUnit.BotId.Id;
						Count = count;
						// Takes the first band whose level range holds the given level.
						var curLevel = baseUnit.Levels.Find(s => Utils.InRange(level, s.Levels.Data.Min, s.Levels.Data.Max));
						// When no band matches, hp and damage stay at the 1.0 multipliers.
						if (curLevel != null)
						{
							// Position of the level within the band, used to interpolate hp and
							// damage between the band's min and max.
							var bandFraction = (level - curLevel.Levels.Data.Min) / (curLevel.Levels.Data.Max - curLevel.Levels.Data.Min);
							_hpModificator = Mathf.Lerp(curLevel.Hp.Data.Min, curLevel.Hp.Data.Max, bandFraction);
							_damageModificator = Mathf.Lerp(curLevel.Damage.Data.Min, curLevel.Damage.Data.Max, bandFraction);
						}
						// Server-built bots are marked so they do not block the wave.
						NotBlockWave = true;
					}

					/// <summary>
					/// JSON-built bots read only bot, count and notBlockWave; their multipliers
					/// stay at 1.0.
					/// </summary>
					public BotsBot(Storage storage, Dictionary<string, object> data)
					{
						Storage = storage;
						
						var jsonGetValues = new JsonUtils.GetValues(null, data);
						
						jsonGetValues.Get(out _Bot, "bot", default(int));
						jsonGetValues.Get(out Count, "count", default(int));
						jsonGetValues.Get(out NotBlockWave, "notBlockWave", default(bool));
					}

					public float HpModificator
					{
						get { return _hpModificator; }
					}

					public float DamageModificator
					{
						get { return _damageModificator; }
					}
					
					/// <summary>
					/// Resolved from Storage.Bots by the stored id on every read.
					/// </summary>
					public Bot Bot
					{
						get { return GetFrom<Bot>(Storage.Bots, _Bot, "Bot"); }
					}
				}
			}

			/// <summary>
			/// Recommended weapon kind for a battle, built from its string name.
			/// </summary>
			public class WeaponRecomendationItem : ContentEntity
			{
				public Storage Storage;
				
				public readonly WeaponKinds WeaponKind;
				public WeaponRecomendationItem(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					
					var jsonGetValues = new JsonUtils.GetValues(null, data);
					
					// Requires a weaponKind key holding a string; a missing key or another type
					// throws here.
					WeaponKind = WeaponKindsConstructor.Create((string) data["weaponKind"]);
				}
			}
			
			/// <summary>
			/// Psi enemy range; both ends default to 0 when absent.
			/// </summary>
			public class PsiEnemiesLimit : ContentEntity
			{
				public Storage Storage;
				
				public readonly int Min;
				public readonly int Max;
				public PsiEnemiesLimit(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					
					var jsonGetValues = new JsonUtils.GetValues(null, data);
					
					jsonGetValues.Get(out Min, "min", default(int));
					jsonGetValues.Get(out Max, "max", default(int));
				}
			}

			/// <summary>
			/// One citadel difficulty of a fight: the psi enemy limits and the bot modifiers by
			/// player level.
			/// </summary>
			public class Difficulty : ContentEntity
			{
				public Storage Storage;

				public readonly PsiEnemiesLimit PsiPotential;
				public List<ModifierInfo> Modifiers;

				public Difficulty(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;

					PsiPotential = new PsiEnemiesLimit(storage, GetHash(data, "psiPotential"));
					Modifiers = new List<ModifierInfo>();
					foreach (var item in JsonUtils.GetList<object>(data, "modifiers"))
					{
						Modifiers.Add(new ModifierInfo(storage, item as Dictionary<string, object>));
					}
				}

				/// <summary>
				/// Hp and damage multipliers that run from Min to Max over the Levels range.
				/// </summary>
				public class ModifierInfo : ContentEntity
				{
					public Storage Storage;

					public readonly MinMaxInt Levels;
					public readonly MinMaxFloat Hp;
					public readonly MinMaxFloat Damage;

					/// <summary>
					/// levels, hp and damage are nested objects, each read through GetHash.
					/// </summary>
					public ModifierInfo(Storage storage, Dictionary<string, object> data)
					{
						Storage = storage;

						Levels = new MinMaxInt(storage, GetHash(data, "levels"));
						Hp = new MinMaxFloat(storage, GetHash(data, "hp"));
						Damage = new MinMaxFloat(storage, GetHash(data, "damage"));
					}
				}

				public class MinMaxInt : ContentEntity
				{
					public Storage Storage;

					public readonly int Min;
					public readonly int Max;

					public MinMaxInt(Storage storage, Dictionary<string, object> data)
					{
						Storage = storage;

						var jsonGetValues = new JsonUtils.GetValues(null, data);

						jsonGetValues.Get(out Min, "min", default(int));
						jsonGetValues.Get(out Max, "max", default(int));
					}
				}

				public class MinMaxFloat : ContentEntity
				{
					public Storage Storage;

					public readonly float Min;
					public readonly float Max;

					public MinMaxFloat(Storage storage, Dictionary<string, object> data)
					{
						Storage = storage;

						var jsonGetValues = new JsonUtils.GetValues(null, data);

						jsonGetValues.Get(out Min, "min", default(float));
						jsonGetValues.Get(out Max, "max", default(float));
					}
				}
			}

			/// <summary>
			/// Read-only wave surface; MaxBots here includes the SetBots cap.
			/// </summary>
			public interface IWave
			{
				int MaxBots { get; }
				float StartDelay { get; }
				float SpawnDelay { get; }
				float SpawnRangeMin { get; }
				float SpawnRangeMax { get; }
				List<Wave.BotsBot> Bots { get; }
				List<string> ActivePoints { get; }
				List<string> UnlockedPoints { get; }
				bool WaitDeathAllPrevBots { get; }
			}
		}
	}
	
	/// <summary>
	/// Fraction definition. Instances sort by Id, and the weapon recommendations come from a JSON
	/// array.
	/// </summary>
	public class Fractions : ContentEntity, IComparable<Fractions>, IComparable
	{
		public Storage Storage;
		
		public readonly int Id;
		public readonly string Title;
		public readonly string GenitiveName;
		public readonly string Icon;
		public readonly string DefeatLoadingBackground;
		public readonly string FightprepareBackground;
		public List<WeaponRecomendationItem> WeaponRecomendation;
		public readonly bool AutoAiming;
		public readonly string TerrorLoadingName;
		private readonly int _SupportUnit;
		public readonly int Order;
		
		public Fractions(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			jsonGetValues.Get(out Id, "id", default(int));
			Title = jsonGetValues.GetString("title").Replace("\\n", "\n");
			GenitiveName = jsonGetValues.GetString("genitiveName").Replace("\\n", "\n");
			Icon = jsonGetValues.GetString("icon").Replace("\\n", "\n");
			DefeatLoadingBackground = jsonGetValues.GetString("defeatLoadingBackground").Replace("\\n", "\n");
			FightprepareBackground = jsonGetValues.GetString("fightprepareBackground").Replace("\\n", "\n");

			var weaponKinds = JsonUtils.GetList<object>(data, "weaponRecomendation");
			WeaponRecomendation = InitArrayWeaponRecomendation(storage, weaponKinds);

			jsonGetValues.Get(out AutoAiming, "autoAiming", default(bool));
			TerrorLoadingName = jsonGetValues.GetString("terrorLoadingName").Replace("\\n", "\n");
			jsonGetValues.Get(out _SupportUnit, "supportUnit", default(int));
			jsonGetValues.Get(out Order, "order", default(int));
		}

		/// <summary>
		/// Returns a new list on each call with the kinds in array order; Capacity is set first so
		/// the list is allocated once.
		/// </summary>
		public List<WeaponKinds> GetWeaponRecommendations()
		{
			var result = new List<WeaponKinds>();
			result.Capacity = WeaponRecomendation.Count;
			foreach (var recom in WeaponRecomendation)
			{
				result.Add(recom.WeaponKind);
			}
			return result;
		}

		/// <summary>
		/// Slot is a zero-based index into the recommendations. A slot past the end gives
		/// WeaponKinds.None, but a negative slot throws from the indexer.
		/// </summary>
		public WeaponKinds GetSlotKind(int slot)
		{
			var list = GetWeaponRecommendations();
			return list.Count > slot ? list[slot] : WeaponKinds.None;
		}

		/// <summary>
		/// One entry per recommendation in the same order, taken from the user's last selected
		/// weapon of that kind.
		/// </summary>
		public List<WeaponInfo> GetLastWeapons(UserInfo userInfo)
		{
			return WeaponRecomendation.Select(recomendation => userInfo.LastSelectedWeapons.GetLastWeaponInfo(recomendation.WeaponKind)).ToList();
		}

		/// <summary>
		/// Throws InvalidCastException for an object that is not a Fractions; null casts through
		/// and compares as greater.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo((Fractions) obj);
		}
		/// <summary>
		/// Same instance compares as 0 and a null other as 1, so nulls sort first; otherwise
		/// ordering is by Id.
		/// </summary>
		public int CompareTo(Fractions other)
		{
			if (ReferenceEquals(this, other))
			{
				return 0;
			}
			if (ReferenceEquals(null, other))
			{
				return 1;
			}
			return Id.CompareTo(other.Id);
		}

		/// <summary>
		/// Resolved from Storage.Units by the stored supportUnit id.
		/// </summary>
		public Units SupportUnit
		{
			get { return GetFrom<Units>(Storage.Units, _SupportUnit, "SupportUnit"); }
		}

		private List<WeaponRecomendationItem> InitArrayWeaponRecomendation(Storage storage, List<object> data)
		{
			var list = new List<WeaponRecomendationItem>();
			foreach (var item in data)
			{
				list.Add(new WeaponRecomendationItem(storage, item as Dictionary<string, object>));
			}
			return list;
		}

		/// <summary>
		/// Same shape as the battle's recommendation item but a separate type, so the two list
		/// types cannot be swapped.
		/// </summary>
		public class WeaponRecomendationItem : ContentEntity
		{
			public Storage Storage;
			
			public readonly WeaponKinds WeaponKind;
			public WeaponRecomendationItem(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				
				var jsonGetValues = new JsonUtils.GetValues(null, data);
				
				WeaponKind = WeaponKindsConstructor.Create((string) data["weaponKind"]);
			}
		}
	}
	

	/// <summary>
	/// Maps an audio code and id to a file path.
	/// </summary>
	public class Audiofiles : ContentEntity
	{
		public Storage Storage;
		
		public readonly int Id;
		public readonly string Code;
		public readonly string File;
		
		public Audiofiles(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			jsonGetValues.Get(out Id, "id", default(int));
			Code = jsonGetValues.GetString("code").Replace("\\n", "\n");
			File = jsonGetValues.GetString("file").Replace("\\n", "\n");
		}
	}
	
	/// <summary>
	/// Base defence configuration. Fraction and fight are kept as ids and resolved from Storage on
	/// read.
	/// </summary>
	public class BaseDefenseSettings : ContentEntity
	{
		public Storage Storage;
		
		public readonly int Id;
		public readonly string PreviewOnGlobe;
		public readonly string LoadingScreen;
		public readonly string TitleDescription;
		public readonly string Description;
		public readonly string TestFightTitle;
		public readonly string TestFightDescription;
		private readonly int _Fraction;
		private readonly int _FightId;
		public readonly int WinRating;
		public readonly Money HelicopterAttackPrice;
		public readonly float MinChanceHelicopterAttack;
		public readonly int RevengeBonus;
		
		public BaseDefenseSettings(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			jsonGetValues.Get(out Id, "id", default(int));
			PreviewOnGlobe = jsonGetValues.GetString("previewOnGlobe").Replace("\\n", "\n");
			LoadingScreen = jsonGetValues.GetString("loadingScreen").Replace("\\n", "\n");
			TitleDescription = jsonGetValues.GetString("titleDescription").Replace("\\n", "\n");
			Description = jsonGetValues.GetString("description").Replace("\\n", "\n");
			TestFightTitle = jsonGetValues.GetString("testFightTitle").Replace("\\n", "\n");
			TestFightDescription = jsonGetValues.GetString("testFightDescription").Replace("\\n", "\n");
			jsonGetValues.Get(out _Fraction, "fraction", default(int));
			jsonGetValues.Get(out _FightId, "fightId", default(int));
			jsonGetValues.Get(out WinRating, "winRating", default(int));
			// The price is a nested JSON object read through GetHash into a Money.
			HelicopterAttackPrice = new Money(storage, GetHash(data, "helicopterAttackPrice"));
			jsonGetValues.Get(out MinChanceHelicopterAttack, "minChanceHelicopterAttack", default(float));
			jsonGetValues.Get(out RevengeBonus, "revengeBonus", default(int));
		}
		
		public Fractions Fraction
		{
			get { return GetFrom<Fractions>(Storage.Fractions, _Fraction, "Fraction"); }
		}
		/// <summary>
		/// Returns the resolved BaseFight from Storage.BaseFights, not the raw id.
		/// </summary>
		public BaseFight FightId
		{
			get { return GetFrom<BaseFight>(Storage.BaseFights, _FightId, "FightId"); }
		}
	}
	
	/// <summary>
	/// One base level row. SetWaves matches Level against the player's base level and uses
	/// MaxEnemies and Squads to cap spawning.
	/// </summary>
	public class BaseLevels : ContentEntity
	{
		public Storage Storage;
		
		public readonly int Id;
		public readonly int Level;
		public readonly int Order;
		public List<Unit> Squads;
		/// <summary>
		/// Becomes the battle's IBattle.MaxAllowedBots after SetWaves.
		/// </summary>
		public readonly int MaxEnemies;
		
		public BaseLevels(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			
			var jsonGetValues = new JsonUtils.GetValues(null, data);
			
			jsonGetValues.Get(out Id, "id", default(int));
			jsonGetValues.Get(out Level, "level", default(int));
			jsonGetValues.Get(out Order, "order", default(int));
			Squads = InitArraySquads(storage, JsonUtils.GetList<object>(data, "squads"));
			jsonGetValues.Get(out MaxEnemies, "maxEnemies", default(int));
		}

		private List<Unit> InitArraySquads(Storage storage, List<object> data)
		{
			var list = new List<Unit>();
			foreach (var item in data)
			{
				list.Add(new Unit(storage, item as Dictionary<string, object>));
			}
			return list;
		}

		/// <summary>
		/// Squad entry naming a base unit, with a count and a size.
		/// </summary>
		public class Unit : ContentEntity
		{
			public Storage Storage;
			
			private readonly int _Id;
			public readonly int Count;
			/// <summary>
			/// SetWaves uses this as the MaxBots cap for a wave that spawns this unit's bot.
			/// </summary>
			public readonly int Size;
			public Unit(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				
				var jsonGetValues = new JsonUtils.GetValues(null, data);
				
				jsonGetValues.Get(out _Id, "id", default(int));
				jsonGetValues.Get(out Count, "count", default(int));
				jsonGetValues.Get(out Size, "size", default(int));
			}
			
			/// <summary>
			/// Resolved from Storage.BaseUnits on every read; UnitComparer compares these resolved
			/// units.
			/// </summary>
			public BaseUnits Id
			{
				get { return GetFrom<BaseUnits>(Storage.BaseUnits, _Id, "Id"); }
			}
		}
	}
}
