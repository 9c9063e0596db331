/*
 * Adapts a base defence fight entry to the local game interface by wrapping one Fight built from
 * the "fight" sub-hash of the server data. A SetUserData overload binds the base id, globe point
 * and optional wave data, and returns the same instance for chaining; until one is called,
 * BaseFightId and PointId stay 0. Queries ignore the fight index, battle or user passed in and
 * answer from the single Fight.Data battle. Titles, descriptions, loading picture and fraction
 * come from Storage.BaseDefenseSettings.
 */
using Assets.Scripts.Common;
using Network;
using ServerSide;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ServerData
{
    public class BaseFight : ContentEntity, ILocalGame
    {
        public Storage Storage;

        public readonly int Id;
        public readonly Fight Fight;

        // Console
        public bool IsConsoleFight { get; set; }

        public PlayerInfo CoopBot { get; private set; }

        public String FightId { get; set; }

        public int BaseFightId { get; private set; }
        public int PointId { get; private set; }
        public EnemyBaseInfo EnemyBaseInfo { get; private set; }

        public BaseFight(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            #region SubContent
            Fight = new Fight(Storage, GetHash(data, "fight"));
            #endregion
        }

        public ILocalGame SetUserData(int baseId, Dictionary<string, object> data, int pointId = -1)
        {
            // Clears any EnemyBaseInfo left by an earlier call so it does not outlive this
            // binding. When data is null, the waves already on the shared Fight.Data are kept
            // rather than reset.
            EnemyBaseInfo = null;
            PointId = pointId;
            BaseFightId = baseId;
            if (data != null)
            {
                Fight.Data.SetWaves(data);
            }
            return this;
        }

        public ILocalGame SetUserData(EnemyBaseInfo enemyBaseInfo)
        {
            EnemyBaseInfo = enemyBaseInfo;
            // Point and base ids are taken from the enemy info, so enemyBaseInfo must not be null
            // because it is dereferenced here.
            PointId = enemyBaseInfo.GlobePointId;
            BaseFightId = enemyBaseInfo.Id;
            if (enemyBaseInfo.BaseInfo != null)
            {
                Fight.Data.SetWaves(enemyBaseInfo.BaseInfo);
            }
            return this;
        }

        public virtual LocalGameType GetPveType()
        {
            return LocalGameType.BaseDefence;
        }

        public Fight.Battle GetBattle(int fightIndex)
        {
            return Fight.Data;
        }

        public Fight GetFight(UserInfo userInfo)
        {
            return Fight;
        }

        public string GetScene(int fightIndex)
        {
            return Fight.Data.Scene.Name;
        }

        /// <summary>
        /// Only one fight exists, so the next and current indexes are both 0 and GetFightsCount
        /// returns 1.
        /// </summary>
        public int GetNextFightIndex(UserInfo userInfo)
        {
            return 0;
        }

        public int GetCurrentFightIndex(UserInfo userInfo)
        {
            return 0;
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
            // A BaseFightId of -1 selects the test-fight title, and any other id uses the regular
            // title; GetDescription follows the same rule.
            return BaseFightId == -1 ? Storage.BaseDefenseSettings.TestFightTitle : Storage.BaseDefenseSettings.TitleDescription;
        }
        public string GetDescription()
        {
            return BaseFightId == -1 ? Storage.BaseDefenseSettings.TestFightDescription : Storage.BaseDefenseSettings.Description;
        }

        public string GetLoadingPicture()
        {
            return Storage.BaseDefenseSettings.LoadingScreen;
        }

        public float GetDuration()
        {
            return Fight.Data.Duration;
        }

        public float GetBotHpMultiplier(int userLevel, int userRating)
        {
            // Убираем множитель ХП
            return 1f;
        }

        public float GetBotDamageMultiplier(int userLevel, int userRating)
        {
            // Убираем множитель дамага
            return 1f;
        }

        public Fractions GetFraction()
        {
            return Storage.BaseDefenseSettings.Fraction;
        }

        public void SetCoopBot(PlayerInfo bot)
        {
            CoopBot = bot;
        }

        /// <summary>
        /// Both bounds come from Fight.Data; the battle argument is not consulted.
        /// </summary>
        public int GetMinPsiPotentialEnemies(Fight.Battle battle)
        {
            return Fight.Data.MinPsiPotentialEnemies;
        }

        public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
        {
            return Fight.Data.MaxPsiPotentialEnemies;
        }
    }
}
