/*
 * Tracks mine-related skills for a user. On construction it subscribes to the depth, capacity and
 * speed skill of every resource in the mine settings and republishes any change as one
 * command-stream event. It also indexes which technologies raise each resource's depth skill and
 * by how much. The getters find a resource by money-type code and read the user's current skill
 * values, returning 0 for unknown resources. GetDepthSkillName uses the index to name the
 * technology tied to a depth level, and Dispose ends the skill subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using UnityEngine;
using Yarx;

namespace ServerSide
{
    /// <summary>
    /// Запись о развитии скила на определённом уровне глубины
    /// </summary>
    public class DepthTechnologyInformation
    {
        public DepthTechnologyInformation(string name, float level)
        {
            Name = name;
            // The bonus is floored, so 2.7 is stored as level 2, and GetDepthSkillName matches on
            // this whole number.
            Level = Mathf.FloorToInt(level);
        }

        public string Name { get; private set; }
        public int Level { get; private set; }
    }

    public class UserDepthSkills : IDisposable
    {
        public const string EVENT_DEPTH_SKILLS_UPDATED = "UserDepthSkills.DepthSkillsUpdated";

        private CompositeDisposable _subscriptions;

        private readonly Storage _storage;
        private readonly UserInfo _userInfo;

        // для каждого ресурса указываем, технологии, в ходе развития которых меняется уровень развития шахты
        private readonly Dictionary<int, List<DepthTechnologyInformation>> _depthTechnologyByResourceCode =
            new Dictionary<int, List<DepthTechnologyInformation>>();

        public UserDepthSkills(UserInfo userInfo)
        {
            _storage = Storage.GetStorage();
            _userInfo = userInfo;

            _subscriptions = new CompositeDisposable();
            // A separate set per skill kind stops a skill shared by several resources from being
            // subscribed twice within that kind. The same code appearing in two kinds is still
            // subscribed once per kind.
            var mineDepthSkills = new HashSet<string>();
            var mineCapacitySkills = new HashSet<string>();
            var mineSpeedSkills = new HashSet<string>();
            
            Action<HashSet<string>, string> trySubscribe = (set, skill) =>
                {
                    if (!set.Contains(skill))
                    {
                        set.Add(skill);
                        _subscriptions.Add(_userInfo.GetSkill(skill).Subscribe(OnDepthSkillChanged));
                    }
                };

            // информация о текущем развитии пользователя
            foreach (var mineSetting in _storage.MinesSettings.Resources)
            {
                // The index is keyed by money-type code, the same code the getters and
                // GetDepthSkillName take.
                FillTechnologiesInfluencedOnMine(_storage, mineSetting.MoneyType.Code,
                                                    mineSetting.AvailableLevelSkill.Code);
                trySubscribe(mineDepthSkills, mineSetting.AvailableLevelSkill.Code);
                trySubscribe(mineCapacitySkills, mineSetting.CapacitySkill.Code);
                trySubscribe(mineSpeedSkills, mineSetting.SpeedSkill.Code);
            }
        }

        #region IDisposable members

        /// <summary>
        /// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
        /// </summary>
        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #endregion

        /// <summary>
        /// The new value is dropped; listeners receive only the event name and must query the
        /// getters again.
        /// </summary>
        private void OnDepthSkillChanged(int skillValue)
        {
            CommandsStreams.Main.OnNext(EVENT_DEPTH_SKILLS_UPDATED);
        }

        /// <summary>
        /// Получить доступный уровень глубины для ресурса
        /// </summary>
        /// <param name="moneyType"></param>
        public int GetAvailableDepthLevel(int moneyType)
        {
            // Find returns the first matching resource; a money type with no settings gives 0.
            var mineSetting = _storage.MinesSettings.Resources.Find(item => item.MoneyType.Code == moneyType);
            return mineSetting != null ? _userInfo.GetSkill(mineSetting.AvailableLevelSkill.Code).CurrentValue : 0;
        }

        /// <summary>
        /// Получить мощность шахты для ресурса
        /// </summary>
        /// <param name="moneyType"></param>
        public int GetMineCapacity(int moneyType)
        {
            var mineSetting = _storage.MinesSettings.Resources.Find(item => item.MoneyType.Code == moneyType);
            return mineSetting != null ? _userInfo.GetSkill(mineSetting.CapacitySkill.Code).CurrentValue : 0;
        }

        /// <summary>
        /// Получить скорость шахты для ресурса
        /// </summary>
        /// <param name="moneyType"></param>
        public float GetMineSpeed(int moneyType)
        {
            var mineSetting = _storage.MinesSettings.Resources.Find(item => item.MoneyType.Code == moneyType);
            if (mineSetting == null)
            {
                return 0.0f;
            }

            var skillBonus = _userInfo.GetSkill(mineSetting.SpeedSkill.Code).CurrentValue;
            var percentBonus = 1.0f;
            // SpeedPercentSkill only decides whether the percent bonus applies; the amount comes
            // from the total of "MINE_SPEED_COMMON_BONUS". For example, a speed skill of 10 with a
            // bonus of 25 gives 10 × 1.25 = 12.5.
            if (mineSetting.SpeedPercentSkill != null)
            {
                var bonus = _userInfo.GetTotalSkillValue("MINE_SPEED_COMMON_BONUS");
                percentBonus += bonus/100.0f;
            }

            return skillBonus*percentBonus;
        }

        /// <summary>
        /// Получить название технологии, которая даёт прибавку в глубине к ресурсу
        /// </summary>
        /// <param name="resourceCode">Код ресурса</param>
        /// <param name="level">искомый уровень глубины</param>
        /// <returns></returns>
        public string GetDepthSkillName(int resourceCode, int level)
        {
            var influencedTechnologies = GetTechnologiesInfluencedOnMine(resourceCode);
            // Picks the first technology whose floored bonus equals level, in the order the
            // storage enumerates technologies. If nothing matches, it returns "Unknown".
            var technology = influencedTechnologies.FirstOrDefault(tech => tech.Level == level);
            return technology == null ? "Unknown" : technology.Name;
        }

        private void FillTechnologiesInfluencedOnMine(Storage storage, int resourceCode, string skillName)
        {
            var influencedTechnologies = GetTechnologiesInfluencedOnMine(resourceCode);

            foreach (var technologyPair in storage.Technologys)
            {
                // Gives -1 when the skill is not found; that and a zero bonus are skipped by the >
                // 0 test. Bonuses between 0 and 1 are kept but floor to level 0.
                var depthLevelBonusPercent = GetTechnologyDepthLevelBonus(technologyPair.Value, skillName);
                if (depthLevelBonusPercent > 0)
                {
                    influencedTechnologies.Add(new DepthTechnologyInformation(technologyPair.Value.Title, depthLevelBonusPercent));
                }
            }
        }

        /// <summary>
        /// Получить на сколько технология увеличивает максимальную глубину ресурса
        /// </summary>
        /// <param name="technology">Описание технологии</param>
        /// <param name="skillName">Поиск осуществляется по навыку</param>
        private float GetTechnologyDepthLevelBonus(Technology technology, string skillName)
        {
            // Skill bonuses in the Bonus list are checked first and the first match wins;
            // AbsoluteSkills is only consulted if none matches.
            foreach (var bonus in technology.Bonus)
            {
                if (bonus.BonusElementsType == Bonus.BonusElementsE.Skill)
                {
                    var bonusData = (Bonus.BonusSkill) bonus.Data;
                    if (bonusData.Skill.Code == skillName)
                    {
                        return bonusData.Value;
                    }
                }
            }

            var pair = technology.AbsoluteSkills.FirstOrDefault(p => p.Key.Code == skillName);
            // FirstOrDefault over key/value pairs gives a default pair with a null Key when
            // nothing matches, which is why Key is tested before Value is used.
            return pair.Key != null ? pair.Value : -1;
        }

        /// <summary>
        /// Works as get-or-create: an unseen code gets an empty list stored in the dictionary, even
        /// on a read from GetDepthSkillName. Callers then add to and read that same stored list.
        /// </summary>
        private List<DepthTechnologyInformation> GetTechnologiesInfluencedOnMine(int resourceCode)
        {
            if (!_depthTechnologyByResourceCode.ContainsKey(resourceCode))
            {
                _depthTechnologyByResourceCode[resourceCode] = new List<DepthTechnologyInformation>();
            }

            return _depthTechnologyByResourceCode[resourceCode];
        }
    }
}
