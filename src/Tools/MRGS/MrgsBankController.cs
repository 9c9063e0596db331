/*
 * Keeps the store's priced products in four reactive lists, sorted by matching each product SKU
 * against the server storage tables. Instance() builds a single shared controller, and its
 * constructor sends the first product request and starts a coroutine that re-requests every 10
 * real-time seconds until a non-empty product list has arrived. The MRGSBank callbacks then refill
 * the lists, set ProductsLoaded and publish EVENT_PRODUCTS_LOADED. The same delegate also handles
 * purchase outcomes: success feeds Facebook and two early-life metrics, and failure publishes the
 * SKU on CommandsStreams.Main. BuyConsumable relies on the product list from the last load for its
 * checkout analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common.Facebook;
using JetBrains.Annotations;
using MRGS;
using Network;
using ServerData;
using UnityEngine;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace Tools.MRGS
{
	public class MrgsBankController : MRGSBankDelegate
	{
		/// <summary>
		/// Published on CommandsStreams.Main only after a non-empty product list has been sorted
		/// into the lists below.
		/// </summary>
		public const string EVENT_PRODUCTS_LOADED = "MrgsBankController.EventProductsLoaded";
        /// <summary>
        /// Each of these lists is cleared and refilled on every non-empty product callback. A SKU
        /// goes into at most one of them, chosen by the lookup order in onBankProductsInfoLoaded.
        /// </summary>
        public readonly ReactiveList<ConsumableBankItem> AvailableConsumableProducts = new ReactiveList<ConsumableBankItem>();
        public readonly ReactiveList<SpecialOfferBankItem> AvailableSpecialOfferProducts = new ReactiveList<SpecialOfferBankItem>();
        public readonly ReactiveList<SkinBankItem> AvailableSkinItemProducts = new ReactiveList<SkinBankItem>();
        public readonly ReactiveList<MultiOfferBankItem> AvailableMultiOfferProducts = new ReactiveList<MultiOfferBankItem>();
		public bool ProductsLoaded { get; set; }
		/// <summary>
		/// Raw products from the last non-empty callback, which BuyConsumable searches. It stays
		/// null until the first such callback.
		/// </summary>
		private List<MRGSBankProduct> _products;

		/// <summary>
		/// Private, so the only instance comes from Instance(). If the bank is unavailable, this
		/// first request does nothing and the coroutine retries it.
		/// </summary>
		private MrgsBankController()
		{
			ProductsLoaded = false;
			RequestProducts();
			DoOnMainThread.Instance.StartCoroutine(CheckProductsLoading());
		}


		private const float PRODUCTS_REFRESH_INTERVAL = 10;
		private static MrgsBankController _instance;

		public static MrgsBankController Instance()
		{
			// Created on the first call and returned on every later call.
			return _instance ?? (_instance = new MrgsBankController());
		}

	    public void RequestProducts()
	    {
	        if(ProductsLoaded)
	            return;
            
	        // Returns without sending a request. The polling coroutine calls this method again
	        // after the next interval.
	        if (!MRGSBank.getInstance().isBankAvailable())
	            return;
            
            var storage = ServerData.Storage.GetStorage();
	        var skus = new List<KeyValuePair<string, string>>();
            foreach (var item in storage.BankItems.Values)
	        {
                if(string.IsNullOrEmpty(item.Sku))
                    continue;
                
                // Every SKU is requested with type "cons", the same type string that BuyConsumable
                // passes to addPayment.
                skus.Add(new KeyValuePair<string, string>(item.Sku, "cons"));
	        }
            foreach (var offer in storage.Offers.Values)
	        {
                // An offer with an empty Sku is skipped even if it has a DiscountSku, so the
                // IsNonEmpty check on Sku below always passes.
                if(string.IsNullOrEmpty(offer.Sku))
                    continue;
                
                if (offer.Sku.IsNonEmpty())
					skus.Add(new KeyValuePair<string, string>(offer.Sku, "cons"));
                if ( offer.DiscountSku.IsNonEmpty())
                    skus.Add(new KeyValuePair<string, string>(offer.DiscountSku, "cons"));
            }

			// The delegate is set just before loading so that the product and purchase callbacks
			// reach this controller.
			MRGSBank.getInstance().Delegate = this;
			MRGSBank.getInstance().loadProductsInfo(skus); 
		}

		private IEnumerator CheckProductsLoading()
		{
			while (!ProductsLoaded)
			{
				yield return new WaitForSecondsRealtime(PRODUCTS_REFRESH_INTERVAL);
				// The flag is checked again after the wait because the callback may have set it in
				// the meantime. For example, if products load at 4 s, the coroutine wakes at 10 s
				// and exits without sending another request.
				if(ProductsLoaded)
					yield break;
				RequestProducts();
			}
		}

		public void onBankProductsInfoLoaded(List<MRGSBankProduct> products)
		{
			// An empty list leaves ProductsLoaded false, so polling keeps re-requesting.
			if(products.Count == 0)
				return;
                
			var storage = ServerData.Storage.GetStorage();
			AvailableConsumableProducts.Clear();
			AvailableSpecialOfferProducts.Clear();
			AvailableSkinItemProducts.Clear();
			AvailableMultiOfferProducts.Clear();
			_products = products;
			foreach (var product in products)
			{
				var sku = product.Sku;
				// Lookup order is bank items, then offers, then base skins, then multioffers. The
				// first table that matches decides the list.
				var item = storage.BankItems.FindValue(value => value.Sku == sku);
				if (item != null)
				{
					AvailableConsumableProducts.Add(new ConsumableBankItem(item, product.Price));
					continue;
				}
				
				// An offer is matched by its Sku first and then by its DiscountSku. The matched
				// SKU is passed on, so the item knows which of the two prices it holds.
				var offer = storage.Offers.FindValue(value => value.Sku == sku)
				         ?? storage.Offers.FindValue(value => value.DiscountSku == sku);
				if (offer != null)
				{
					AvailableSpecialOfferProducts.Add(new SpecialOfferBankItem(offer, sku, product.Price, product.PriceMicros));
					continue;
				}				

				var skin = storage.BaseSkins.FindValue(value => value.Sku == sku);
				if (skin != null)
				{
					AvailableSkinItemProducts.Add(new SkinBankItem(skin, sku, product.Price, product.PriceMicros));
					continue;
				}

				var multiOffer = storage.Multioffers.FindValue(value => value.Sku == sku);
				if (multiOffer != null)
				{
					AvailableMultiOfferProducts.Add(new MultiOfferBankItem(multiOffer, sku, product.Price, product.PriceMicros, product.Currency));
					continue;
				}

				// An unmatched SKU is logged and dropped, and the loop goes on with the next
				// product.
				Debug.LogError("Unknown sku: {0}".F(sku));
			}
			// The flag is set and the event raised only after all lists are filled, so subscribers
			// see complete lists.
			ProductsLoaded = true;
			CommandsStreams.Main.OnNext(EVENT_PRODUCTS_LOADED);
		}

		public void onBankPurchaseSuccess(MRGSBankProduct product)
		{
            Debug.Log("onBankPurchaseSuccess: {0}".F(product));
            FacebookUtils.ProcessPurchase(product);
            
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            // Time since registration. A purchase 30 hours after registering records only metric
            // 858, while one after 5 hours records both metrics.
            var timeDiff = ServerSide.UserInfoComponents.TimeManager.Get().Now - userInfo.RegistrationTime.CurrentValue.CreateFromUnixTime();
            if (timeDiff.TotalHours < 24)
                MRGSMetrics.getInstance().AddMetric(857, 1, userInfo.Level.CurrentValue, 0);
            if (timeDiff.TotalDays < 7)
                MRGSMetrics.getInstance().AddMetric(858, 1, userInfo.Level.CurrentValue, 0);
		}

		public void onBankPurchaseFailed(MRGSBankProduct product, string description)
		{		
			Debug.LogWarning("onBankPurchaseFailed: {0}\n{1}".F(product, description));
			// Listeners receive only the SKU of the failed product.
			CommandsStreams.Main.OnNext<string>("BankPayments.eventPaymentFail", product.Sku);
		}

        public void BuyConsumable(string sku)
        {
            MRGSBank.getInstance().addPayment(sku, "cons");
            // The checkout event is logged only if the SKU is in the last loaded list. Before the
            // first load, or for an unknown SKU, no event is sent after addPayment.
            var productToBuy = _products.Find(item => item.Sku == sku);
            if (productToBuy != null)
                FacebookUtils.LogInitiatedCheckoutEvent(productToBuy);
        }
	}
}
