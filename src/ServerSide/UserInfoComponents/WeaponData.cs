/*
 * Holds one weapon's server state as reactive values: experience, tracked flag, class, slot data,
 * skill upgrades and bonus statuses. Update applies a server dictionary. The constructors start
 * empty, parse a dictionary, or take slots and upgrades directly. CompareTo orders weapons by
 * slots, then by skill upgrades.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
public class WeaponData
{
    public const string EXPERIENCE_KEY = "exp";
    public const string WATCHED_KEY = "watch";
    public const string CLASS_KEY = "class";
    public readonly UnityBehavior<SlotsData> SlotsData;
    public readonly UnityBehavior<SkillsUpgradesData> SkillsUpgradesData;
    public readonly WeaponBonusStatuses WeaponBonusStatuses = new WeaponBonusStatuses();
    internal WeaponsClass CurrentClass;
    public UnityBehavior<bool> IsTracked = new UnityBehavior<bool>(false);
    public UnityBehavior<int> WeaponExperience = new UnityBehavior<int>(0);

    public WeaponData()
    {
        SlotsData = new UnityBehavior<SlotsData>(new SlotsData());
        SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData());
    }

    /// <summary>
    /// Update runs before the slot and upgrade wrappers are created; it touches only the other
    /// fields.
    /// </summary>
    public WeaponData(Dictionary<string, object> data)
    {
        Update(data);
        SlotsData = new UnityBehavior<SlotsData>(new SlotsData(data));
        SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
    }

    /// <summary>
    /// Does not call Update, so experience stays 0, tracking false and CurrentClass null.
    /// </summary>
    public WeaponData(List<int> slots, Dictionary<string, int> skillUpgrades)
    {
        SlotsData = new UnityBehavior<SlotsData>(new SlotsData(slots));
        SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(skillUpgrades));
    }

    public void Update(Dictionary<string, object> data)
    {
        // Experience is kept as is when its key is missing, but class and tracking are reset from
        // each dictionary.
        if (data.ContainsKey(EXPERIENCE_KEY))
        {
            var exp = JsonUtils.JsonGetInt(EXPERIENCE_KEY, data);
            WeaponExperience.OnNext(exp);
        }

        CurrentClass = ParseCurrentClass(data);

        IsTracked.OnNext(data.ContainsKey(WATCHED_KEY) && JsonUtils.JsonGetBool(WATCHED_KEY, data));
        WeaponBonusStatuses.Update(data);
    }

    public static WeaponsClass ParseCurrentClass(Dictionary<string, object> data)
    {
        // Matches the "class" string against each WeaponsClass letter, ignoring case; returns null
        // when the data or the key is missing.
        if (data != null && data.ContainsKey(CLASS_KEY))
        {
            var classString = JsonUtils.JsonGetString(CLASS_KEY, data);
            return
                Utils.FirstOrDefaultValue(Storage.GetStorage().WeaponsClass,
                    c => c.Letter.Equals(classString, StringComparison.InvariantCultureIgnoreCase));
        }
        return null;
    }

    public int CompareTo(object obj)
    {
        var other = obj as WeaponData;
        // Any argument that is not a WeaponData sorts this instance after it.
        if (other == null) return 1;
        var result = SlotsData.CurrentValue.CompareTo(other.SlotsData.CurrentValue);
        if (result != 0) return result;
        return SkillsUpgradesData.CurrentValue.CompareTo(other.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
    }
}
}
