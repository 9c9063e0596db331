/*
 * Fills one row of a helicopter attack result with a defeated squad's level text, count and, when
 * the unit is found in storage, its icon and armored marker.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public class HelicopterAttackResultItem : MonoBehaviour
    {
        [SerializeField] private GameObject _iconDefenceType;
        [SerializeField] private Text _level;
        [SerializeField] private Text _count;
        [SerializeField] private Image _icon;

        public void Init(Storage storage, EnemyBaseInfo.BaseSquadInfo defeatedSquadInfo)
        {
            _level.text = Utils.F(GeneratorUtils.GetPhrase(storage, "PlatzUnit_LvlNumber"), defeatedSquadInfo.Level);
            _count.text = defeatedSquadInfo.Count.ToString();

            BaseUnits baseUnit;
            // If the unit id is missing from storage, the level and count are still set, but the
            // icon and the armored marker keep whatever they showed before.
            if (!storage.BaseUnits.TryGetValue(defeatedSquadInfo.UnitId, out baseUnit)) return;

            _icon.sprite = AtlasManager.Load(baseUnit.UnitId.Picture);
            _iconDefenceType.SetActive(baseUnit.UnitId.Armored);
        }
    }
}
