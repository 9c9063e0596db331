/*
 * Computes, on the client, the experience a local fight should give the user and how the battle's
 * weapon experience splits across the weapons used. GetUserExp adds the current battle's
 * guaranteed experience plus a game-type bonus: for missions and mines the mission's win bonus on
 * the last fight, for terror games every win bonus of the terror type. GetWeaponExp totals the
 * bots' weapon experience for the current battle, divides it among known weapons in proportion to
 * their damage, and gives the rounding remainder to one weapon.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using Network.Client;

    using ServerData;

    using UnityEngine;

    using Utils = Assets.Scripts.Common.Utils;

    public static class FightFinishRewardHelper
    {
        public static int GetUserExp(ILocalGame localGame)
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var currentFightIdx = localGame.GetCurrentFightIndex(userInfo);
            var battle = localGame.GetBattle(currentFightIdx);
            var totalExp = 0;

            if (battle.Bonus != null)
            {
                totalExp += battle.Bonus.GetGuaranteedExp();
            }

            switch (localGame.GetPveType())
            {
                case LocalGameType.Mission:
                case LocalGameType.Mine:
                    {
                        // Mission and mine games add the win bonus only on the final fight index,
                        // e.g. with 3 fights only at index 2.
                        if (currentFightIdx == localGame.GetFightsCount() - 1)
                        {
                            // Mine games also look up storage.Missions by the game id.
                            var mission = storage.Missions.GetValueAlways(localGame.GetId());
                            if (mission != null)
                            {
                                totalExp += mission.BonusWin.GetGuaranteedExp();
                            }
                        }

                        break;
                    }

                case LocalGameType.Terror:
                    {
                        // Terror win bonuses are added on every fight, not only the last. Game
                        // types not listed here get only the battle bonus.
                        var terror = storage.Terrors.GetValueAlways(localGame.GetId());
                        if (terror != null)
                        {
                            foreach (var bonus in terror.Type.BonusWin)
                            {
                                totalExp += bonus.GetGuaranteedExp();
                            }
                        }

                        break;
                    }
            }

            return totalExp;
        }

        public static Dictionary<int, int> GetWeaponExp(ILocalGame localGame, PlayerStatistics playerStatistics)
        {
            var result = new Dictionary<int, int>();

            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var currentFightIdx = localGame.GetCurrentFightIndex(userInfo);
            var battleExp = GetBattleWeaponExp(localGame.GetBattle(currentFightIdx));
            var totalItemsDamage = 0;
            var _foundWeapons = new Dictionary<int, int>();
            // Damage entries whose id is not a weapon in storage are dropped and left out of the
            // total, so each share is relative to weapon damage only.
            foreach (var item in playerStatistics.ItemsDamage)
            {
                var weapon = storage.GetWeapon(item.Key);
                if (weapon == null)
                {
                    continue;
                }

                _foundWeapons[item.Key] = item.Value;
                totalItemsDamage += item.Value;
            }

            var exp = 0;
            var differentExpItemId = -1;
            var lastDecimalPart = 0f;
            foreach (var weapon in _foundWeapons)
            {
                var weaponId = weapon.Key;
                // When all weapon damage is zero, each weapon gets an equal share. With no weapons
                // the loop never runs and the result is empty.
                var damagePart = totalItemsDamage > 0 ? (float)weapon.Value / totalItemsDamage : 1f / _foundWeapons.Count;
                var weaponRealExp = battleExp * damagePart;
                // Flooring each share can leave the sum below battleExp. The fractional parts are
                // tracked so the shortfall can be placed below.
                var weaponExp = Mathf.FloorToInt(weaponRealExp);
                result[weaponId] = weaponExp;
                exp += weaponExp;

                var decimalPart = weaponRealExp - weaponExp;

                // The strict comparison keeps the first weapon with the largest fraction. If every
                // fraction is 0, no weapon is picked.
                if (lastDecimalPart < decimalPart)
                {
                    lastDecimalPart = decimalPart;
                    differentExpItemId = weaponId;
                }
            }

            // For example, battleExp 10 with damages 1 and 2 gives shares 3.33 and 6.67. These are
            // floored to 3 and 6, so exp is 9, and the second weapon has the larger fraction and
            // gets the missing 1, ending at 7.
            if ((battleExp > exp) && (differentExpItemId != -1))
            {
                result[differentExpItemId] += battleExp - exp;
            }

            return result;
        }

        private static int GetBattleWeaponExp(ServerData.Fight.Battle battle)
        {
            var battleExp = 0f;
            foreach (var wave in battle.Waves)
            {
                foreach (var bot in wave.Bots)
                {
                    battleExp += bot.Bot.WeaponExp * bot.Count;
                }
            }

            // Bot weapon experience can be fractional, so the total is rounded up, e.g. 0.9 × 3 =
            // 2.7 becomes 3.
            return Mathf.CeilToInt(battleExp);
        }
    }
}
