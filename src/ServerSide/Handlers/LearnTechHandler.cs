/*
 * Starts studying a technology. It prices the tech, applying the storage discount when the tech
 * has one, and if the user can pay, it sets the study end time and learning states and spends the
 * money, each behind its own update key.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class LearnTechHandler : BaseHandler
  {
    public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_STUDY_TECHNOLOGY_NOT_ENOUGH_MONEY";

    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var result = false;
      var learnTechCommand = command as LearnTechCommand;

      // When neither 'technology' nor 'money' is to be updated, this returns true at once, before
      // the type check and without raising any callback.
      if (!ShouldUpdate("technology", updateKeys) && !ShouldUpdate("money", updateKeys))
      {
        return true;
      }

      if (learnTechCommand != null)
      {
        var userInfo = UserInfo.GetUserInfo();
        var tech = userInfo.Technologies.Find(item => item.Id == learnTechCommand.TechnologyId);

        // The discount stays 0 unless the tech is flagged; its value comes from the economic
        // settings.
        var discount = 0f;
        if (tech.HasDiscount)
        {
          discount = Storage.GetStorage().EconomicSettings.TechnologyDiscount;
        }

        var price = UserInfo.MoneyCount.CreateFromServerMoneyCounts(tech.StorageTech.Price, discount);
        var enoughMoney = userInfo.CheckEnoughMoney(price);
        if (enoughMoney)
        {
          if (ShouldUpdate("technology", updateKeys))
          {
            var startTime = Assets.Scripts.Common.Utils.CreateFromUnixTime(learnTechCommand.StartTime);
            // The study end time is the command's Unix start time plus the tech's stored duration.
            tech.StudyTime = startTime.Add(tech.StorageTech.Duration);
            tech.State.OnNext(UserInfo.Technology.StateE.Learning);
            tech.StorageTech.LearningState.OnNext(Technology.LearningStateE.LearningInProgress);
          }

          if (ShouldUpdate("money", updateKeys))
          {
            userInfo.SpendMoney(price);
          }

          learnTechCommand.OnSuccess(new Dictionary<string, object>());
          result = true;
        }
        else
        {
          learnTechCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
        }

        learnTechCommand.OnSuccess = data => { };
        learnTechCommand.OnError = Debug.LogError;
      }
      else
      {
        Debug.Log("Miss much command type");
      }

      return result;
    }
  }
}
