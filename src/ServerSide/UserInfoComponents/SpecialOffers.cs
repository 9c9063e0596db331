/*
 * Keeps the offer list in step with the server. Each update matches offers by id, refreshing
 * existing ones in place, adding those known to storage and dropping those no longer sent. It then
 * announces the change.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Tools.MRGS;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class SpecialOffers 
	{
		public const string EVENT_OFFERS_UPDATED = "SpecialOffers.EventOffersUpdated";
		public const string OFFERS_KEY = "offers";

		private readonly MrgsBankController _mrgsBankController;
		
		public readonly ReactiveList<SpecialOfferInfo> Offers = new ReactiveList<SpecialOfferInfo>();

		public SpecialOffers(MrgsBankController mrgsBankController)
		{
			_mrgsBankController = mrgsBankController;
		}

		public ReactiveList<SpecialOfferBankItem> AvailableBankProducts => _mrgsBankController.AvailableSpecialOfferProducts;

		public void UpdateData(Dictionary<string, object> data)
		{
			// Without the offers key the list is left as is and no event is sent.
			if(!data.ContainsKey(OFFERS_KEY))
				return;

			var offersData = JsonUtils.JsonGetDict(OFFERS_KEY, data);
			var storage = ServerData.Storage.GetStorage();
			
			// Starts as every current offer; each one found in the data is struck off, and
			// whatever remains is removed after the loop.
			List<SpecialOfferInfo> infosForRemove = Offers.ToList();
			foreach (var keyValuePair in offersData)
			{
				int offerId = keyValuePair.Key.ConvertToInt();
				var offersDataInfo =keyValuePair.Value.CastToDictonary();

				SpecialOfferInfo info = Offers.Find(item => item.StorageOffer.Id == offerId);
				if (info != null)
				{
					infosForRemove.Remove(info);
					info.UpdateData(offersDataInfo);
					continue;
				}

				ServerData.Offers storageOffer = storage.Offers.GetValueAlways(offerId);
				// Ids unknown to storage are skipped without notice.
				if (storageOffer != null)
				{
					Offers.Add(new SpecialOfferInfo(storageOffer, offersDataInfo));
				}
			}

			infosForRemove.ForEach(info => Offers.Remove(info));
			CommandsStreams.Main.OnNext(EVENT_OFFERS_UPDATED);
		}
	}
}
