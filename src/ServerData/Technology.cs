/*
 * Reads one technology record from a parsed JSON dictionary and resolves its prerequisite
 * technology and skill codes through Storage. The static Prepare methods each walk every
 * technology in storage and return per-id dictionaries. They compute learning states (from user
 * info plus PlayerPrefs visit flags), readable profit lines (from technology bonuses, item, drone
 * and building restrictions, and skills), and unlock scientific levels. These results match what
 * SetContentRelatedData and SetUserRelatedData take. LearningState is an observable value that the
 * two Mark methods advance by one step after saving a flag. Both CompareTo and
 * CompareTechnologyByOpenTimeAndId order technologies by Order, then by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using Yarx.Subjects;
using Object = System.Object;
using Phrase = Assets.Scripts.ServerData.GeneratorUtils;

namespace ServerData
{
	public class Technology : ContentEntity, ITechProfit, IComparable<Technology>
	{
		public enum LearningStateE
		{
			NotVisible = 0,
			Unvisited = 1,
			Visited = 2,
			Blocked = 3,
			Announced = 4,
			DiscountProgress = 5,
			DiscountComplete = 6,
			VisitedDiscount = 7,
			LearningInProgress = 8,
			LearningComplete = 9,
			Received = 10
		}
		public enum ProfitType
		{
			Item,
			Drone,
			Mine,
			Technology,
			Skill,
			Building,
			NewUserLevelTechnology
		}
		public class Profit
		{
			public ProfitType Type;
			public string Description;
		}	

		public Storage Storage;
		public readonly int Id;
		public readonly String Title;
		public readonly String Picture;
		public readonly String AdditionalPicture;
		public readonly String Description;
		/// <summary>
		/// Starts as Unvisited until SetUserRelatedData pushes a state. The Mark methods only move
		/// it forward from one specific state each.
		/// </summary>
		public readonly UnityBehavior<LearningStateE> LearningState = new UnityBehavior<LearningStateE>(LearningStateE.Unvisited);
		public bool IsShownInCollider { get; set; }
		/// <summary>
		/// Null until SetContentRelatedData is called, typically with the list PrepareTechProfits
		/// built for this Id.
		/// </summary>
		public List<Profit> Profits { get; private set; }
		public int UnlockLevel { get; private set; }
		
		/// <summary>
		/// Raw id of the prerequisite technology. RestrictionTechnology resolves it through Storage
		/// each time it is read.
		/// </summary>
		private readonly int _RestrictionTechnology;
		public List<Bonus> Bonus;
		private Dictionary<string, Int32> _AbsoluteSkills = new Dictionary<string, Int32>();
		
		public readonly TimeSpan Duration;
		public List<Money> Price;
		public readonly Int32 Discount;
		public List<RestrictionType> DiscountRestrictions;
		public List<Target> DiscountTargets;
		public readonly Int32 Order;
		public readonly bool RootTechnology;
		public readonly int TrackingPriority;
		
		private Dictionary<string, Int32> _Skills = new Dictionary<string, Int32>();
        /// <summary>
        /// Phrase key formatted with the granted technology's title in ParseBonusTechnologies.
        /// </summary>
        public const string TECHNOLOGY_REWARD_ID = "TechRewardTech";

		public Technology(
			Storage storage,
			Dictionary<string, Object> data)
		{
			Storage = storage;
			JsonUtils.GetValues g = new JsonUtils.GetValues(null, data);

			g.Get(out Id, "id", 0);
			// Text fields turn literal backslash-n sequences from the data into real line breaks.
			Title = g.GetString("title", string.Empty).Replace(@"\n", "\n");
			Picture = g.GetString("picture", string.Empty).Replace(@"\n", "\n");
			AdditionalPicture = g.GetString("additional_picture", string.Empty).Replace(@"\n", "\n");
			Description = g.GetString("description", string.Empty).Replace(@"\n", "\n");
			g.Get(out _RestrictionTechnology, "restrictionTechnology", 0);
			Bonus = InitArrayBonus(storage, JsonUtils.GetList<Object>(data, "bonus"));
			foreach (KeyValuePair<string, object> pair in GetHash(data, "absoluteSkills"))
			{
				_AbsoluteSkills.Add(JsonUtils.CastToString(pair.Key), JsonUtils.CastToInt(pair.Value));
			}
			foreach (KeyValuePair<string, object> pair in GetHash(data, "skills"))
			{
				_Skills.Add(JsonUtils.CastToString(pair.Key), JsonUtils.CastToInt(pair.Value));
			}
			// The "duration" key is read without a guard: it must hold a dictionary, or the
			// indexer or cast throws. The seconds come from that dictionary's "value" key.
			Duration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("value", (Dictionary<string, Object>)data["duration"], 0));
			Price = InitArrayPrice(storage, JsonUtils.GetList<Object>(data, "price"));
			g.Get(out Discount, "discount", 0);
			DiscountRestrictions = InitArrayDiscountRestrictions(storage, JsonUtils.GetList<Object>(data, "discountRestrictions"));
			DiscountTargets = InitArrayDiscountTargets(storage, JsonUtils.GetList<Object>(data, "discountTargets"));
			g.Get(out Order, "order", 0);
			g.Get(out RootTechnology, "rootTechnology", false);
			g.Get(out TrackingPriority, "trackingPriority", 0);

		}

		/// <summary>
		/// Looked up again on every access rather than cached, so it reflects the current Storage
		/// contents. GetRestrictions reads it twice.
		/// </summary>
		public Technology RestrictionTechnology {get {
		  return GetFrom(Storage.Technologys, _RestrictionTechnology, "RestrictionTechnology");
		}}

		/// <summary>
		/// Lazily pairs each stored skill code with the first Skill in Storage.Skills whose Code
		/// matches. The lookup reruns on every enumeration.
		/// </summary>
		public IEnumerable<KeyValuePair<Skill, Int32>> AbsoluteSkills { get {
			foreach (var item in _AbsoluteSkills)
			{
				yield return new KeyValuePair<Skill, int>(Storage.Skills.FirstOrDefaultValue(x => (x.Code == item.Key)), item.Value);
			}
		}}
		public IEnumerable<KeyValuePair<Skill, Int32>> Skills { get {
			foreach (var item in _Skills)
			{
				yield return new KeyValuePair<Skill, int>(Storage.Skills.FirstOrDefaultValue(x => (x.Code == item.Key)), item.Value);
			}
		}}
        /// <summary>
        /// Each element is cast with "as", so a non-dictionary element reaches the Bonus
        /// constructor as null. The three helpers below follow the same pattern.
        /// </summary>
        List<Bonus> InitArrayBonus(Storage storage, List<Object> data)
        {
            var arr = new List<Bonus>();
            foreach(var elem in data)
            {
                arr.Add(new Bonus(storage, elem as Dictionary<string, object>));
            }

            return arr;
        }
        List<Money> InitArrayPrice(Storage storage, List<Object> data)
        {
            var arr = new List<Money>();
            foreach (var elem in data)
            {
                arr.Add(new Money(storage, elem as Dictionary<string, object>));
            }

            return arr;
        }
        List<RestrictionType> InitArrayDiscountRestrictions(Storage storage, List<Object> data)
        {
            var arr = new List<RestrictionType>();
            foreach (var elem in data)
            {
                arr.Add(new RestrictionType(storage, elem as Dictionary<string, object>));
            }

            return arr;
        }
        List<Target> InitArrayDiscountTargets(Storage storage, List<Object> data)
        {
            var arr = new List<Target>();
            foreach (var elem in data)
            {
                arr.Add(new Target(storage, elem as Dictionary<string, object>));
            }

            return arr;
        }


		public void SetContentRelatedData(List<Technology.Profit> profits)
		{
			Profits = profits;
		}

		public void SetUserRelatedData(Technology.LearningStateE learningState, int unlockLevel)
		{
			LearningState.OnNext(learningState);
			UnlockLevel = unlockLevel;
		}

		/// <summary>
		/// Per-technology PlayerPrefs keys; for id 42 they are "visitTech42" and
		/// "visitTechDiscount42".
		/// </summary>
		private static string PrefsVisitKey(int id)
		{
			return "visitTech" + id;
		}
		private static string PrefsVisitDiscount(int id)
		{
			return "visitTechDiscount" + id;
		}

		/// <summary>
		/// Starts each technology from its PlayerPrefs visit flag, where the discount flag wins
		/// over the plain one, then lets server state override it. A technology missing from the
		/// user is NotVisible. Untouched ones (state None) are Announced only if among the nearest
		/// announced, otherwise NotVisible. Unmet restrictions give Blocked. A study time in the
		/// future gives LearningInProgress, and one in the past gives Received or LearningComplete.
		/// When no study has started, the visit flag stands.
		/// </summary>
		public static Dictionary<int, Technology.LearningStateE> PrepareLearningStates(Storage storage, ServerSide.UserInfo userInfo)
		{
			var result = new Dictionary<int, Technology.LearningStateE>();
			var now = userInfo.TimeManager.Now;
			var nearestAnnounced = GetNearestAnnouncedTechnologies(storage, userInfo);

			foreach (var pair in storage.Technologys)
			{
				var techId = pair.Value.Id;

				var visited = LearningStateE.Unvisited;
				if (PlayerPrefs.HasKey(PrefsVisitDiscount(techId)))
				{
					visited = LearningStateE.VisitedDiscount;
				}
				else if (PlayerPrefs.HasKey(PrefsVisitKey(techId)))
				{
					visited = LearningStateE.Visited;
				}
				
				var tech = userInfo.Technologies.Find(t => t.Id == techId);
				if (tech == null)
				{
					visited = LearningStateE.NotVisible;
				}
				else if (tech.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.None)
				{
					visited = nearestAnnounced.Contains(tech.StorageTech)
						? LearningStateE.Announced
						: LearningStateE.NotVisible;
				}
				else
				{
					var allow = userInfo.IsRestrictionSatisfied(pair.Value.GetRestrictions());
					if (!allow)
					{
						visited = LearningStateE.Blocked;
					}
					else
					{
						var ut = Utils.GetUnixTimeStamp(tech.StudyTime);
						if (ut == 0)
						{
							// если ut == 0, значит технологию еще не начали изучать, выходим
						}
						else if (tech.StudyTime > now)
						{
							visited = LearningStateE.LearningInProgress;
						}
						else if (ut > 0 && tech.StudyTime <= now)
						{
							if (tech.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.Learning)
							{
								// Side effect: a finished Learning technology is switched to
								// ReadyForReceive on the user's own state object. So this method
								// changes user info, not only the returned dictionary.
								tech.State.OnNext(ServerSide.UserInfo.Technology.StateE.ReadyForReceive);
							}
							bool learned = tech.State.CurrentValue == ServerSide.UserInfo.Technology.StateE.Learned;
							// Only Learned counts as received. Any other state with a past study
							// time, including the ReadyForReceive just set, reports
							// LearningComplete.
							visited = learned ? LearningStateE.Received : LearningStateE.LearningComplete;
						}
					}
					
				}

				result[techId] = visited;
			}

			return result;
		}

		/// <summary>
		/// Walks the scientific levels above the user's current one, in ascending order, and stops
		/// once AnnouncedTechnologiesCount technologies are collected. Example: count 3, user level
		/// 5, level 6 opens 2 and level 7 opens 4; it returns both from level 6 plus the first from
		/// level 7. A count of 0 or less still returns one technology, because the check runs after
		/// each add.
		/// </summary>
		private static List<Technology> GetNearestAnnouncedTechnologies(Storage storage, ServerSide.UserInfo userInfo)
		{
			// The limit comes from the global storage instance, while the level range comes from
			// the storage argument.
			var maxCount = ServerData.Storage.GetStorage().EconomicSettings.AnnouncedTechnologiesCount;
			var res = new List<Technology>();
			var enough = false;
			for (var i = userInfo.ScientificLevel.CurrentValue + 1; i <= storage.UserSettings.MaxScientificLevel; ++i)
			{
				var newTechs = userInfo.GetNewTechnologies(i);
				foreach (var t in newTechs)
				{
					res.Add(t);
					enough = res.Count >= maxCount;
					if (enough) break;
				}
				if (enough) break;
			}
			return res;
		}

		/// <summary>
		/// Seeds an empty list for every technology, so technologies without profits still get an
		/// entry. The lists are then filled in pass order: granted technologies, items, drones,
		/// buildings, then skills.
		/// </summary>
		public static Dictionary<int, List<Technology.Profit>> PrepareTechProfits(Storage storage)
		{
			var result = new Dictionary<int, List<Technology.Profit>>();
			foreach (var pair in storage.Technologys)
			{
				result[pair.Key] = new List<Technology.Profit>();
			}
			ParseBonusTechnologies(storage, result);
			ParseTechProfitsFromEntityRestrictions(result, storage, GetProfitsList(storage.Items), Technology.ProfitType.Item, "TechRewardItem");
			ParseTechProfitsFromEntityRestrictions(result, storage, GetProfitsList(storage.Drones), Technology.ProfitType.Drone, "TechRewardDroneUpgrade");
			ParseTechProfitsFromEntityRestrictions(result, storage, GetProfitsList(storage.Buildings), Technology.ProfitType.Building, "TechRewardBuildingUpgrade");
			ParseTechSkillProfits(result, storage);
			return result;
		}

		/// <summary>
		/// Every technology defaults to level 1. Levels are then scanned in ascending order and
		/// overwrite earlier entries, so a technology listed at levels 2 and 4 ends up with 4.
		/// </summary>
		public static Dictionary<int, int> PrepareUnlockLevels(Storage storage, ServerSide.UserInfo userInfo)
		{
			var result = new Dictionary<int, int>();
			foreach (var pair in storage.Technologys.Values)
			{
				result[pair.Id] = 1;
			}
			for (var i = 1; i <= storage.UserSettings.MaxScientificLevel; ++i)
			{
				var newTechs = userInfo.GetNewTechnologies(i);
				foreach (var t in newTechs)
				{
					result[t.Id] = i;
				}
			}
			return result;
		}

		/// <summary>
		/// Technologies without bonuses are skipped. For the others, technology-type bonuses with a
		/// resolvable target are collected and sorted by Order then Id, then turned into one profit
		/// line each. The list is reused across technologies, hence the Clear.
		/// </summary>
		private static void ParseBonusTechnologies(Storage storage, Dictionary<int, List<Technology.Profit>> profitsDict)
		{
			var rewardedTechs = new List<Technology>();
			foreach (var tech in storage.Technologys.Values)
			{
				if (tech.Bonus == null || tech.Bonus.Count == 0)
				{
					continue;
				}
				rewardedTechs.Clear();
				for (var i = 0; i < tech.Bonus.Count; ++i)
				{
					var b = tech.Bonus[i];
					if (b.BonusElementsType == ServerData.Bonus.BonusElementsE.Technology)
					{
						var data = b.Data as ServerData.Bonus.BonusTechnology;
						if (data == null || data.Technology == null)
						{
							continue;
						}
						rewardedTechs.Add(data.Technology);
					}
				}
				rewardedTechs.Sort(CompareTechnologyByOpenTimeAndId);
				for (var i = 0; i < rewardedTechs.Count; ++i)
				{
					var t = rewardedTechs[i];
					var benefit = Phrase.GetPhrase(storage, TECHNOLOGY_REWARD_ID).F(t.GetTitle());
					var profit = new Technology.Profit {Type = ProfitType.Technology, Description = benefit};
					profitsDict[tech.Id].Add(profit);
				}
			}
		}
		/// <summary>
		/// Only the visit states have a shown state; every other learning state maps to None.
		/// </summary>
		public static ServerSide.UserInfo.ShownState ConvertLearningStateToShownState(LearningStateE learningState)
		{
			switch (learningState)
			{
				case LearningStateE.Unvisited:
					return ServerSide.UserInfo.ShownState.Unvisited;
				case LearningStateE.Visited:
					return ServerSide.UserInfo.ShownState.Visited;
				case LearningStateE.VisitedDiscount:
					return ServerSide.UserInfo.ShownState.VisitedDiscount;
				case LearningStateE.DiscountComplete:
					return ServerSide.UserInfo.ShownState.DiscountComplete;
				default:
					return ServerSide.UserInfo.ShownState.None;
			}
		}
		/// <summary>
		/// Same ordering as CompareTo, in delegate form for List.Sort. Example: Order 2/Id 9 sorts
		/// before Order 3/Id 1, and Order 2/Id 4 before Order 2/Id 9.
		/// </summary>
		public static int CompareTechnologyByOpenTimeAndId(Technology a, Technology b)
		{
			var diff = a.Order.CompareTo(b.Order);
			return diff == 0 ? a.Id.CompareTo(b.Id) : diff;
		}
		/// <summary>
		/// Adds skill profit lines from three sources in this order: skill bonuses, absolute
		/// skills, then relative skills. Any entry whose phrase comes back empty from BenefitHelper
		/// is dropped.
		/// </summary>
		private static void ParseTechSkillProfits(
			Dictionary<int, List<Technology.Profit>> cache,
			Storage storage)
		{
			Action<int, string, int> addSkillProfit = (techId, skillCode, skillValue) =>
			{
				var benefit = BenefitHelper.GetSkillPhrase(skillCode, skillValue, storage);
				if (benefit.IsNonEmpty())
				{
				    var profit = new Technology.Profit { Type = ProfitType.Skill, Description = benefit };
				    cache[techId].Add(profit);

			    }
			};
			foreach (var tech in storage.Technologys.Values)
			{
				tech.Bonus.ForEach(bonus =>
				{
					var data = bonus.Data as ServerData.Bonus.BonusSkill;
					if (data == null)
					{
						return;
					}
					addSkillProfit(tech.Id, data.Skill.Code, data.Value);
				});

				foreach (var pair in tech.AbsoluteSkills)
				{
					addSkillProfit(tech.Id, pair.Key.Code, pair.Value);
				}
				foreach (var pair in tech.Skills)
				{
					addSkillProfit(tech.Id, pair.Key.Code, pair.Value);
				}
			}
		}		

		/// <summary>
		/// Inverts restrictions: for every entity whose restriction conditions name a technology,
		/// that technology gains a profit line with the entity's title. Example: an item restricted
		/// by technology 7 adds an Item profit to technology 7's list.
		/// </summary>
		private static void ParseTechProfitsFromEntityRestrictions(
			Dictionary<int, List<Technology.Profit>> cache,
			Storage storage,
			List<ITechProfit> list,
			Technology.ProfitType profitType,
			string phraseName)
		{
			foreach (var entity in list)
			{
				entity.GetRestrictions().ForEach(restriction =>
				{
					restriction.Data.Conditions.ForEach(condition =>
					{
						var data = condition.ConditionAsTechnology();
						if (data == null)
						{
							return;
						}
						var tech = data.Technology;
						// A condition naming a technology that was not seeded is logged with the
						// entity's type and id, then skipped, instead of throwing on the
						// dictionary lookup.
						if (!cache.ContainsKey(tech.Id))
						{
							var type = entity.GetType();
							Debug.LogError(
								string.Format("{0} {1} contains unknown technology {2}",
									type.FullName, entity.GetId(), tech.Id));
							return;
						}
						cache[tech.Id].Add(
							new Technology.Profit
							{
								Type = profitType,
								Description = Phrase.GetPhrase(storage, phraseName).F(entity.GetTitle())
							});
					});
				});
			}
		}
		/// <summary>
		/// Upcasts the storage values so one parsing routine serves items, drones and buildings.
		/// </summary>
		private static List<ITechProfit> GetProfitsList<T>(Dictionary<int, T> dictionary) where T : ITechProfit
		{
			return dictionary.Values.ToList().ConvertAll(item => (ITechProfit)item);
		}

		public int GetId()
		{
			return Id;
		}

		public string GetTitle()
		{
			return Title;
		}

		/// <summary>
		/// Wraps the single prerequisite, if any, in one "and" restriction holding one Technology
		/// condition. With no prerequisite the list is empty, and PrepareLearningStates passes that
		/// empty list to IsRestrictionSatisfied.
		/// </summary>
		public List<RestrictionType> GetRestrictions()
		{
			var restrictions = new List<RestrictionType>();
			if (RestrictionTechnology != null)
			{
				var cts = new RestrictionType.Restriction.ConditionStruct.TechnologyRestriction(
					Storage,
					RestrictionTechnology.Id);
				var cs = new RestrictionType.Restriction.ConditionStruct(
					Storage,
					cts,
					RestrictionType.Restriction.ConditionStruct.ConditionTypesE.Technology);
				var cond = new List<RestrictionType.Restriction.ConditionStruct> {cs};
				var res = new RestrictionType.Restriction(
					Storage,
					cond,
					RestrictionType.Restriction.ConditionCheckTypesE.@and);
				var rest = new RestrictionType(Storage, res);
				restrictions.Add(rest);
			}

			return restrictions;
		}
		/// <summary>
		/// Saves the flag immediately so the next PrepareLearningStates sees Visited. The live
		/// state changes only from Unvisited, so Blocked, Announced or learning states are not
		/// overwritten.
		/// </summary>
		public void MarkTechAsVisited()
		{
			PlayerPrefs.SetInt(PrefsVisitKey(Id), 1);
			PlayerPrefs.Save();
			if (LearningState.CurrentValue == LearningStateE.Unvisited)
			{
				LearningState.OnNext(LearningStateE.Visited);
			}
		}
		/// <summary>
		/// Moves the live state only from Visited. From any other state only the flag is saved, and
		/// it takes effect on the next PrepareLearningStates.
		/// </summary>
		public void MarkTechDiscountAsVisited()
		{
			PlayerPrefs.SetInt(PrefsVisitDiscount(Id), 1);
			PlayerPrefs.Save();
			if (LearningState.CurrentValue == LearningStateE.Visited)
			{
				LearningState.OnNext(LearningStateE.VisitedDiscount);
			}
		}

		/// <summary>
		/// True when this technology is the target or leads to it through a chain of
		/// technology-granting bonuses, searched depth-first. Example: A grants B and B grants C,
		/// so A.IsLeadsToTechnology(C.Id) is true.
		/// </summary>
		public bool IsLeadsToTechnology(int technologyId)
		{
			if (Id == technologyId)
			{
				return true;
			}
			foreach (var bonus in Bonus)
			{
				if (bonus.DataIsTechnology() && bonus.DataAsTechnology().Technology.IsLeadsToTechnology(technologyId))
				{
					return true;
				}
			}
			return false;
		}

		public int CompareTo(Technology other)
		{
			var cmp = Order.CompareTo(other.Order);
			if (cmp == 0)
			{
				cmp = Id.CompareTo(other.Id);
			}
			return cmp;
		}
	}
}
