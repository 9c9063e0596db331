/*
 * Keeps one reactive completed flag per weapon bonus index, filled from the "bonuses" table of
 * server data. Update creates a flag for a new index or pushes the value into the existing one, so
 * subscribers of a flag keep getting its changes.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class WeaponBonusStatuses
    {
        public const string BONUSES_KEY = "bonuses";
        private Dictionary<int, UnityBehavior<bool>> _bonusStatus = new Dictionary<int, UnityBehavior<bool>>();

        public UnityBehavior<bool> GetWeaponBonusStatus(int index)
        {
            // A new false behavior is built as the fallback on every call, even when the index
            // already has one.
            return _bonusStatus.GetValueOrCreateNew(index, new UnityBehavior<bool>(false));
        }

        public void Update(Dictionary<string, object> data)
        {
            // Data must not be null; without the key, every flag stays as it is.
            if (data.ContainsKey(BONUSES_KEY))
            {
                var bonusesData = JsonUtils.JsonGetHashtable(BONUSES_KEY, data);

                foreach (var pair in bonusesData)
                {
                    var keyInt = Utils.ConvertToInt(pair.Key);
                    var valueBool = Utils.ConvertToBool(pair.Value);
                    if (!_bonusStatus.ContainsKey(keyInt))
                    {
                        _bonusStatus[keyInt] = new UnityBehavior<bool>(valueBool);
                    }
                    _bonusStatus[keyInt].OnNext(valueBool);
                }
            }
        }
    }
}
