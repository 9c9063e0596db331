/*
 * Buys a special offer for the user: it finds the offer by its storage id, removes it from the
 * user's list, charges the discounted or regular price, and then grants the offer's bonus, with
 * each step behind its update key. Every exit after the type check raises one callback and clears
 * both.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;

namespace ServerSide.Handlers
{
  public class OfferBuyHandler : BaseHandler
  {
    public const string ERROR_INVALID_OFFER_ID = "ERROR_INVALID_OFFER_ID";
    public const string ERROR_NO_ENOUGHT_MONEY = "ERROR_NO_ENOUGHT_MONEY";

    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var offerBuyCommand = command as OfferBuyCommand;
      if (offerBuyCommand == null)
      {
        UnityEngine.Debug.Log("Mismatch command type");
        return false;
      }

      var userInfo = UserInfo.GetUserInfo();
      var specialOfferInfo =
          userInfo.SpecialOffers.Offers.Find(info => info.StorageOffer.Id == offerBuyCommand.OfferId);

      if (specialOfferInfo == null)
      {
        offerBuyCommand.OnError(ERROR_INVALID_OFFER_ID);
        RemoveCommandCallbacks(command);
        return false;
      }

      if (ShouldUpdate("offers", updateKeys))
      {
        userInfo.SpecialOffers.Offers.Remove(specialOfferInfo);
      }

      if (ShouldUpdate("money", updateKeys))
      {
        // The discount price applies only while the offer's discount is active.
        var moneys = specialOfferInfo.IsDiscountActive
            ? specialOfferInfo.StorageOffer.DiscountPrice
            : specialOfferInfo.StorageOffer.Price;

        var neededMoneys = UserInfo.MoneyCount.CreateFromServerMoneyCounts(moneys);
        // The funds check runs only inside the money branch; when money updates are skipped, the
        // bonus is granted without it.
        if (userInfo.GetMissingMoney(neededMoneys).Count > 0)
        {
          offerBuyCommand.OnError(ERROR_NO_ENOUGHT_MONEY);
          RemoveCommandCallbacks(command);
          return false;
        }

        userInfo.SpendMoney(neededMoneys);
      }

      GiveBonusIfNeeded(userInfo, specialOfferInfo.StorageOffer.Bonus, updateKeys);

      offerBuyCommand.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(command);
      return true;
    }

    /// <summary>
    /// Success calls become no-ops, and later errors go to the Unity log.
    /// </summary>
    private void RemoveCommandCallbacks(CommandBase itemSkillUpgradeCommand)
    {
      itemSkillUpgradeCommand.OnSuccess = data => { };
      itemSkillUpgradeCommand.OnError = UnityEngine.Debug.LogError;
    }
  }
}
