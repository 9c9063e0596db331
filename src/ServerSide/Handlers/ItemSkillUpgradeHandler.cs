/*
 * Upgrades one skill of an item, either by one level or by a multi-upgrade step. It validates the
 * item, its upgrade data and the skill's level cap, prices the upgrade and checks that the user
 * can pay. It then spends the money and applies the upgraded skill data to the matching weapon,
 * companion or armor record. Each exit after the type check raises one callback and clears both.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class ItemSkillUpgradeHandler : BaseHandler
  {
    /// <summary>
    /// Error codes sent through OnError, one for each failed check below.
    /// </summary>
    public const string ERROR_INVALID_ITEM_ID = "ERROR_ITEM_UPGRADE_INVALID_ITEM_ID";
    public const string ERROR_INVALID_SKILL_ID = "ERROR_ITEM_UPGRADE_INVALID_SKILL_ID";
    public const string ERROR_SKILL_LEVEL_CAP = "ERROR_ITEM_UPGRADE_SKILL_LEVEL_CAP";
    public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_ITEM_UPGRADE_NOT_ENOUGH_MONEY";

    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var itemSkillUpgradeCommand = command as ItemSkillUpgradeCommand;
      if (itemSkillUpgradeCommand == null)
      {
        UnityEngine.Debug.Log("Mismatch command type");
        return false;
      }

      var item = Storage.GetStorage().Items.GetValueAlways(itemSkillUpgradeCommand.ItemId);
      if (item == null)
      {
        itemSkillUpgradeCommand.OnError(ERROR_INVALID_ITEM_ID);
        RemoveCommandCallbacks(command);
        return false;
      }

      // Missing upgrade data is reported as an invalid skill id rather than an invalid item.
      var skillsUpgradesData = item.GetSkillsUpgradesData();
      if (skillsUpgradesData == null)
      {
        itemSkillUpgradeCommand.OnError(ERROR_INVALID_SKILL_ID);
        RemoveCommandCallbacks(command);
        return false;
      }

      var userInfo = UserInfo.GetUserInfo();
      var skillStorage = item.GetSkill(itemSkillUpgradeCommand.SkillId);

      // SkillLevel must be below LevelMax: with a cap of 10, level 9 can still be upgraded and
      // level 10 is rejected.
      if (itemSkillUpgradeCommand.SkillLevel >= skillStorage.LevelMax)
      {
        itemSkillUpgradeCommand.OnError(ERROR_SKILL_LEVEL_CAP);
        RemoveCommandCallbacks(command);
        return false;
      }

      var neededMoneys = new List<UserInfo.MoneyCount>();
      // A multi-upgrade is priced as one money count for the current level; a single upgrade
      // builds one count per storage price entry, from that entry's money type code and its price
      // for the current level.
      if (itemSkillUpgradeCommand.IsMultiUpgrade())
      {
        neededMoneys.Add(skillStorage.GetMultiupgradePrice(itemSkillUpgradeCommand.SkillLevel));
      }
      else
      {
        neededMoneys.AddRange(UserInfo.MoneyCount.CreateFromServerMoneyCounts(skillStorage.Price,
            price => price.MoneyType.Code.ToString(),
            price => price.GetPriceForLevel(itemSkillUpgradeCommand.SkillLevel)));
      }

      // Money is checked before any change, so a failed check leaves both money and skills as they
      // were.
      var missingMoneys = userInfo.GetMissingMoney(neededMoneys);
      if (missingMoneys.Count > 0)
      {
        itemSkillUpgradeCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
        RemoveCommandCallbacks(command);
        return false;
      }

      if (ShouldUpdate("money", updateKeys))
      {
        userInfo.SpendMoney(neededMoneys);
      }

      if (ShouldUpdate("items", updateKeys))
      {
        // A single upgrade advances the skill by one step; a multi-upgrade uses the step that
        // storage gives for the current level.
        var multiUpgradeStep = itemSkillUpgradeCommand.IsMultiUpgrade()
            ? skillStorage.GetMultiUpgradeStep(itemSkillUpgradeCommand.SkillLevel)
            : 1;
        var upgradedSkillData = skillsUpgradesData.Upgrade(itemSkillUpgradeCommand.SkillId, multiUpgradeStep);
        if (item.IsWeapon())
        {
          var weaponInfo = userInfo.AllWeapons.Find(info => info.Id == item.Id);
          weaponInfo.Data.SkillsUpgradesData.OnNext(upgradedSkillData);
        }
        else if (item.IsCompanion())
        {
          var companionInfo = userInfo.Companions.Find(info => info.Id == item.Id);
          companionInfo.SkillsUpgradesData.OnNext(upgradedSkillData);
        }
        else if (item.IsArmor())
        {
          var armorInfo = userInfo.Armors.Find(info => info.Id == item.Id);
          armorInfo.SkillsUpgradesData.OnNext(upgradedSkillData);
        }
        else
        {
          Debug.LogError("Don't know how to upgrade item of this type: " + item.ItemTypeType);
        }

        // The upgrade event is published whenever the items update applies, including the
        // unknown-type branch that only logs.
        CommandsStreams.Main.OnNext("Item.EventItemUpgrade", item);
      }

      itemSkillUpgradeCommand.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(command);
      return true;
    }

    private void RemoveCommandCallbacks(CommandBase itemSkillUpgradeCommand)
    {
      itemSkillUpgradeCommand.OnSuccess = data => { };
      itemSkillUpgradeCommand.OnError = Debug.LogError;
    }
  }
}
