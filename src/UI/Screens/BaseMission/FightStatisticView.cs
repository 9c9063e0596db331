/*
 * Fills the post-fight statistic bars for completion, grenade damage, healing, player damage and
 * companion damage, plus the battle time. Each bar gets a start value, an end value and a maximum.
 * With no previous statistic, start and end are both the new values; otherwise each bar runs from
 * the previous fight's value to the new one. The maxima come from the current battle's total bot
 * health and from the strongest medic and grenade items in storage.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using System;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class FightStatisticView
    {
        public FightStatisticView()
        {
        }

        [SerializeField] private DeltaProgressbarWithLabel _completionProgress;
        [SerializeField] private DeltaProgressbarWithLabel _killWithGrenades;
        [SerializeField] private DeltaProgressbarWithLabel _healed;
        [SerializeField] [FormerlySerializedAs("_totalDamage")] private DeltaProgressbarWithLabel _playerDamage;
        [SerializeField] private DeltaProgressbarWithLabel _totalCompanionDamage;
        [SerializeField] private Text _battleTime;

        public void Initialize(ILocalGame localGame, UserInfo userInfo, FightStatistic previousStatistic,
            FightStatistic newStatistic)
        {
            // Total bot health is the denominator for the completion percent and the maximum for
            // both damage bars.
            var totalBotHealth = GetTotalBotHealth(localGame, userInfo);

            var storage = Storage.GetStorage();
            var usedConsumablesLimit =
                storage.GetConsumableFightLimit(ConsumableType.FirstAidKit, 999999);
            // The heal maximum is the best single medic heal times the first aid kit fight limit,
            // e.g. 150 per kit with a limit of 3 gives 450.
            var maxHealValue = GetMaxHealValue() * usedConsumablesLimit;
            var maxGrenadeDamage = GetMaxGrenadeDamage() * storage.Settings.GrenadeMaxDamageMultiplier;
            // Completion is team damage as a rounded share of total bot health, e.g. 1500 damage
            // against 6000 health gives 25.
            var totalTeamDamagePercent = Mathf.RoundToInt((float)newStatistic.TotalTeamDamage / totalBotHealth * 100);
            // Duration is truncated to whole seconds before formatting, so 83.7 shows as 83
            // seconds.
            _battleTime.text = TimeSpan.FromSeconds((int) newStatistic.Duration).ToGameString(true);
            // Player damage is team damage minus companion damage, e.g. 1500 - 400 = 1100.
            var pureTotalDamage = newStatistic.TotalTeamDamage - newStatistic.CompanionDamage;
            if (previousStatistic == null)
            {
                // Start and end are the same value here, so the bars show no change from an
                // earlier fight.
                _completionProgress.SetValue(totalTeamDamagePercent, totalTeamDamagePercent, 100);
                _killWithGrenades.SetValue(newStatistic.GrenadeDamage, newStatistic.GrenadeDamage, maxGrenadeDamage);
                _healed.SetValue(newStatistic.TotalHealed, newStatistic.TotalHealed,
                    maxHealValue);
                _playerDamage.SetValue(pureTotalDamage, pureTotalDamage,
                    totalBotHealth);
                _totalCompanionDamage.SetValue(newStatistic.CompanionDamage, newStatistic.CompanionDamage,
                    totalBotHealth);
            }
            else
            {
                var prevTotalTeamDamagePercent =
                    Mathf.RoundToInt((float)previousStatistic.TotalTeamDamage / totalBotHealth * 100);
                var pureTotalDamagePrevious = previousStatistic.TotalTeamDamage - previousStatistic.CompanionDamage;
                _completionProgress.SetValue(prevTotalTeamDamagePercent, totalTeamDamagePercent,
                    100);
                _killWithGrenades.SetValue(previousStatistic.GrenadeDamage, newStatistic.GrenadeDamage,
                    maxGrenadeDamage);
                _healed.SetValue(previousStatistic.TotalHealed, newStatistic.TotalHealed,
                    maxHealValue);
                _playerDamage.SetValue(pureTotalDamagePrevious, pureTotalDamage,
                    totalBotHealth);
                _totalCompanionDamage.SetValue(previousStatistic.CompanionDamage, newStatistic.CompanionDamage,
                    totalBotHealth);
            }
        }

        private static float GetTotalBotHealth(ILocalGame localGame, UserInfo userInfo)
        {
            // Uses the battle at the user's current fight index, so it describes whichever fight
            // that index points at when this view is filled.
            var currentFightIndex = localGame.GetCurrentFightIndex(userInfo);
            var battle = localGame.GetBattle(currentFightIndex);

            var botsHealthMultiplier =
                localGame.GetBotHpMultiplier(userInfo.Level.CurrentValue, userInfo.Rating.CurrentValue);
            var totalBotHealth = 0f;

            foreach (var wave in battle.Waves)
            {
                foreach (var botWithCount in wave.Bots)
                {
                    // Each entry adds the bot's base health times the level and rating multiplier
                    // times its count, e.g. 200 × 1.5 × 4 = 1200.
                    var botHealth = botWithCount.Bot.Health * botsHealthMultiplier * botWithCount.Count;

                    totalBotHealth += botHealth;
                }
            }

            return totalBotHealth;
        }

        private float GetMaxHealValue()
        {
            var itemsStorage = Storage.GetStorage().Items.Values;
            float maximumHealValue = 0;
            foreach (var item in itemsStorage)
            {
                // Heal values pass through the user's restore-health modifier before comparison;
                // with no medic item the result stays 0.
                if (item.IsMedicItem())
                {
                    var healValue = UserInfo.GetUserInfo().CalculateModifiedRestoreHealth(item.TypeAsBattle().PropertiesAsFirstAidKit().RestoreHealth);
                    if (maximumHealValue < healValue)
                    {
                        maximumHealValue = healValue;
                    }
                }
            }

            return maximumHealValue;
        }

        private float GetMaxGrenadeDamage()
        {
            var itemsStorage = Storage.GetStorage().Items.Values;
            float maximumGrenadeDamage = 0;
            foreach (var item in itemsStorage)
            {
                // Takes the highest raw grenade Damage; the caller applies the storage multiplier.
                if (item.IsGrenade())
                {
                    var grenadeDamage = item.TypeAsBattle().PropertiesAsGrenade();
                    if (grenadeDamage.Damage > maximumGrenadeDamage)
                    {
                        maximumGrenadeDamage = grenadeDamage.Damage;
                    }
                }
            }

            return maximumGrenadeDamage;
        }


    }
}
