/*
 * Fills a stats container with one row per damage type from storage, sorted by Order. The type
 * whose code maps to PsiPowerWpn is left out. Each row's DamageTypeStatRow is initialized with its
 * type and the shared value colors.
 */
using System.Linq;
using Network;
using ServerData;
using UnityEngine;

namespace UI.Screens.PlayerProfile.Stats
{
    public static class DamageTypeStatsBuilder
    {
        public static void FillDamageTypes(ContainerManager containerManager, PlayerStatsTab.ValueColors valueColors)
        {
            var damageTypes = Storage.GetStorage().DamageTypes.Values.OrderBy(types => types.Order).ToList();
            damageTypes.RemoveAll(type => DamageTypeCodeCreator.Create(type.Code) == DamageTypeCode.PsiPowerWpn);
            // Cleared before filling, so each call rebuilds the rows from the current list.
            containerManager.Clear();
            containerManager.FillWithItems(damageTypes, (type, go) =>
            {
                var row = go.GetComponent<DamageTypeStatRow>();
                row.Init(type, valueColors);
            });
        }
    }
}
