/*
 * Debug payment command that adds the id of the user's current multi-offer, read from UserInfo
 * when the command is constructed, not when it is sent.
 */
using Newtonsoft.Json.Linq;
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
  public class DebugMultiOfferPaymentCommand : Assets.Scripts.ServerSide.Commands.DebugPaymentCommand
  {
    [AmfProperty( "multiofferId" )]
    public int MultiOfferId { get; private set; }

    public DebugMultiOfferPaymentCommand( string rateId, string platform ) : base( rateId, platform )
    {
      var userInfo = UserInfo.GetUserInfo();
      MultiOfferId = userInfo.MultiOffers.Items.Current.StorageMultiOffer.Id;
    }
  }
}
