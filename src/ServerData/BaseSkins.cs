/*
 * Builds a purchasable base skin from a JSON-style dictionary: id, title, order, restrictions,
 * scene name, scene key, prices and discount settings. Each payment entry in PaymentTypes and
 * DiscountPaymentTypes reads its "choice" key and keeps either an iOS or an Android holder of a
 * rate id. Sku picks the rate id for the platform that GetCurrentPlatform reports and caches it.
 * Scene resolves the stored scene name against Storage.Scenes on first use. DownloadQueue reads
 * Scene and SceneKey to find a skin's scene and logic files.
 */
using System.Collections.Generic;
using System;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;
using UnityEngine;

namespace ServerData
{
	public class BaseSkins : ContentEntity
	{
		private string _sku;
        public Storage Storage;		
        public readonly int Id;		
        public readonly string Title;		
        public readonly int Order;
        public List<RestrictionType> Restrictions;		
        public readonly int SkillValue;
		/// <summary>
		/// Raw scene name from the "scene" key; Scene resolves it lazily into _SceneObj.
		/// </summary>
		private readonly string _Scene;
		private Scene _SceneObj;
        public readonly string SceneKey;		
        public readonly string LoadingScreen;		
        public readonly string GlobusArt;
        public List<Money> DiscountPrice;		
        public List<Money> BuyPrice;		
        public List<BaseSkins.PaymentTypesChoiceItem> PaymentTypes;		
        public List<BaseSkins.DiscountPaymentTypesChoiceItem> DiscountPaymentTypes;
        /// <summary>
        /// Built from the integer "discountTime" value, read as seconds.
        /// </summary>
        public readonly TimeSpan DiscountTime;
		


		public BaseSkins(Storage storage, Dictionary<string, object> data)
		{
        	this.Storage = storage;
        
            GetValues jsonGetValues = new GetValues(null, data);


			jsonGetValues.Get(out Id, "id", 0);
        
        
        	// Literal backslash-n sequences in the text become real line breaks, as with the other
        	// string fields below.
        	Title = jsonGetValues.GetString("title", string.Empty).Replace("\\n","\n");
        
        
			jsonGetValues.Get(out Order, "order", 0);
        
        
        
        
        
        
        	Restrictions = InitArrayRestrictions(storage, JsonUtils.GetList<object>(data, "restrictions"));
        
        
			jsonGetValues.Get(out SkillValue, "skillValue", 0);
			jsonGetValues.Get(out _Scene, "scene", string.Empty);
        
        
        	SceneKey = jsonGetValues.GetString("sceneKey", string.Empty).Replace("\\n","\n");
       
			
			
        	LoadingScreen = jsonGetValues.GetString("loadingScreen", string.Empty).Replace("\\n","\n");
        
			
			
        	GlobusArt = jsonGetValues.GetString("globusArt", string.Empty).Replace("\\n","\n");
        
        
        	DiscountPrice = InitArrayDiscountPrice(storage, JsonUtils.GetList<object>(data, "discountPrice"));
        
        	BuyPrice = InitArrayBuyPrice(storage, JsonUtils.GetList<object>(data, "buyPrice"));
        
        	PaymentTypes = InitArrayPaymentTypes(storage, JsonUtils.GetList<object>(data, "paymentTypes"));
        
        	DiscountPaymentTypes = InitArrayDiscountPaymentTypes(storage, JsonUtils.GetList<object>(data, "discountPaymentTypes"));
        
        	DiscountTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("discountTime",data));

			
                        
		}// END constructor




		/// <summary>
		/// Returns Android whatever device the code runs on, so Sku resolves to the Android rate
		/// id.
		/// </summary>
		public static BaseSkins.PaymentTypesChoiceItem.TypesE GetCurrentPlatform()
		{
			return BaseSkins.PaymentTypesChoiceItem.TypesE.Android;
		}

		/// <summary>
		/// Computed on first read and then cached. It is set to an empty string before the search,
		/// so a skin with no entry for the current platform keeps returning an empty string without
		/// searching again.
		/// </summary>
		public string Sku
		{
			get
			{
				if (_sku != null)
				{
					return _sku;
				}
				_sku = string.Empty;
				foreach (var paymentType in PaymentTypes)
				{
					// The first entry matching the platform decides the result, and the loop stops
					// there.
					if (paymentType.TypesType == GetCurrentPlatform())
					{
						switch (paymentType.TypesType)
						{
							case BaseSkins.PaymentTypesChoiceItem.TypesE.Ios:
								_sku = paymentType.PaymentTypesAsIos().RateId;
							break;
							case BaseSkins.PaymentTypesChoiceItem.TypesE.Android:
								_sku = paymentType.PaymentTypesAsAndroid().RateId;
							break;
						}
						break;
					}
				}
				return _sku;
			}
		}

		/// <summary>
		/// Looks up the scene whose Name equals _Scene and stores the match. If there is no match,
		/// null is returned and the lookup is retried on the next read.
		/// </summary>
		public Scene Scene => _SceneObj ?? (_SceneObj = Utils.FindValue(Storage.Scenes, item => item.Name == _Scene));
		
		
		
		
		
		private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
		{
			var array = new List<RestrictionType>();
			
			
			
			// An entry that is not a dictionary is passed to the constructor as null. The same
			// holds for the other InitArray methods.
			foreach (var obj in data)
			{
				array.Add(new RestrictionType(storage, obj as Dictionary<string, object>));
			}
			return array;
		}

		
		private List<Money> InitArrayDiscountPrice(Storage storage, List<object> data)
		{
			var array = new List<Money>();
			

			
			foreach (var obj in data)
			{
				array.Add(new Money(storage, obj as Dictionary<string, object>));
			}
			
			return array;
		}
		
		private List<Money> InitArrayBuyPrice(Storage storage, List<object> data)
		{
			var array = new List<Money>();
			

			
			foreach (var obj in data)
			{
				array.Add(new Money(storage, obj as Dictionary<string, object>));
			}
			
			return array;
		}
		
		private List<BaseSkins.PaymentTypesChoiceItem> InitArrayPaymentTypes(Storage storage, List<object> data)
		{
			var array = new List<BaseSkins.PaymentTypesChoiceItem>();
			

			
			foreach (var obj in data)
			{
				array.Add(new BaseSkins.PaymentTypesChoiceItem(storage, obj as Dictionary<string, object>));
			}
			
			return array;
		}
		
		private List<BaseSkins.DiscountPaymentTypesChoiceItem> InitArrayDiscountPaymentTypes(Storage storage, List<object> data)
		{
			var array = new List<BaseSkins.DiscountPaymentTypesChoiceItem>();
			

			
			foreach (var obj in data)
			{
				array.Add(new BaseSkins.DiscountPaymentTypesChoiceItem(storage, obj as Dictionary<string, object>));
			}
			
			return array;
		}
		
		/// <summary>
		/// A payment option for one platform, holding a boxed Ios or Android object chosen by the
		/// "choice" value.
		/// </summary>
		public class PaymentTypesChoiceItem : IOfferBankPaymentType
		{
			public Storage Storage;
			
			
			public object PaymentTypes;
			public enum TypesE
			{
				Ios,
				Android
			}
			
			/// <summary>
			/// Left at the enum default, Ios, when "choice" is missing, so PaymentTypesIsIos also
			/// returns true for such entries.
			/// </summary>
			public BaseSkins.PaymentTypesChoiceItem.TypesE TypesType;
			public string Choice;




			public PaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
			{
			
				this.Storage = storage;
				
				
				PaymentTypes = CreateTypes(storage, data);
		



			}// END constructor

			/// <summary>
			/// Precondition: PaymentTypesIsAndroid is true and "choice" was "android". Otherwise
			/// PaymentTypesAsAndroid returns null and reading RateId throws NullReferenceException.
			/// IosRateId below has the same rule for iOS.
			/// </summary>
			public string AndroidRateId()
			{
				return PaymentTypesAsAndroid().RateId;
			}

			public string IosRateId()
			{
				return PaymentTypesAsIos().RateId;
			}

			/// <summary>
			/// A missing "choice" key gives null and leaves Choice unset. An unknown value is
			/// stored in Choice but also gives null. The cast throws InvalidCastException if the
			/// value is not a string.
			/// </summary>
			private object CreateTypes(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				string value = (string)data["choice"];
				Choice = value;
				if (value == "ios")
				{
					TypesType = BaseSkins.PaymentTypesChoiceItem.TypesE.Ios;
					return new BaseSkins.PaymentTypesChoiceItem.Ios(storage, data);
				}
				if (value == "android")
				{
					TypesType = BaseSkins.PaymentTypesChoiceItem.TypesE.Android;
					return new BaseSkins.PaymentTypesChoiceItem.Android(storage, data);
				}
				return null;
			}

			public virtual bool PaymentTypesIsIos()
			{
				return TypesType == BaseSkins.PaymentTypesChoiceItem.TypesE.Ios;
			}

			public virtual bool PaymentTypesIsAndroid()
			{
				return TypesType == BaseSkins.PaymentTypesChoiceItem.TypesE.Android;
			}

			/// <summary>
			/// The "as" cast returns null whenever the stored object is not of the requested
			/// platform type.
			/// </summary>
			public virtual BaseSkins.PaymentTypesChoiceItem.Ios PaymentTypesAsIos()
			{
				return PaymentTypes as BaseSkins.PaymentTypesChoiceItem.Ios;
			}

			public virtual BaseSkins.PaymentTypesChoiceItem.Android PaymentTypesAsAndroid()
			{
				return PaymentTypes as BaseSkins.PaymentTypesChoiceItem.Android;
			}
			
			
			/// <summary>
			/// Holds only the platform's rate id, read from "rateId".
			/// </summary>
			public class Ios: ContentEntity
			{
				public Storage Storage;
				
				
				public readonly string RateId;		
				
				
				
				public Ios(Storage storage, Dictionary<string, object> data)
				{
				
					this.Storage = storage;
					
					
					GetValues jsonGetValues = new GetValues(null, data);
					
					
			
			
        			RateId = jsonGetValues.GetString("rateId", string.Empty).Replace("\\n","\n");
        
        
        
        	
			
                
				}// END constructor
				
			   
			}			
			
			public class Android: ContentEntity
			{
				public Storage Storage;
				
				
				public readonly string RateId;		
				
				
				
				public Android(Storage storage, Dictionary<string, object> data)
				{
				
					this.Storage = storage;
					
					
					GetValues jsonGetValues = new GetValues(null, data);
					
					
			
			
        			RateId = jsonGetValues.GetString("rateId", string.Empty).Replace("\\n","\n");
        
        
        
        	
			
                
				}// END constructor
				
			   
			}			
			
			 
		}	
		
		/// <summary>
		/// Same layout as PaymentTypesChoiceItem, but used for discounted prices.
		/// </summary>
		public class DiscountPaymentTypesChoiceItem : IOfferBankPaymentType
		{
			public Storage Storage;
			
			
			public object DiscountPaymentTypes;
			public enum TypesE
			{
				Ios,
				Android
			}
			
			public BaseSkins.DiscountPaymentTypesChoiceItem.TypesE TypesType;
			public string Choice;




			public DiscountPaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
			{
			
				this.Storage = storage;
				
				
				DiscountPaymentTypes = CreateTypes(storage, data);
		



			}// END constructor

			/// <summary>
			/// Forwards to the Discount-prefixed checks so that this type answers the same
			/// interface calls as the regular payment item.
			/// </summary>
			public bool PaymentTypesIsAndroid()
			{
				return DiscountPaymentTypesIsAndroid();
			}

			public bool PaymentTypesIsIos()
			{
				return DiscountPaymentTypesIsIos();
			}

			/// <summary>
			/// Same precondition as in PaymentTypesChoiceItem: the stored choice must match the
			/// platform, or RateId is read from null.
			/// </summary>
			public string AndroidRateId()
			{
				return DiscountPaymentTypesAsAndroid().RateId;
			}

			public string IosRateId()
			{
				return DiscountPaymentTypesAsIos().RateId;
			}

			/// <summary>
			/// Same parsing rules as PaymentTypesChoiceItem.CreateTypes: a missing or unknown
			/// choice gives null.
			/// </summary>
			private object CreateTypes(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				string value = (string)data["choice"];
				Choice = value;
				if (value == "ios")
				{
					TypesType = BaseSkins.DiscountPaymentTypesChoiceItem.TypesE.Ios;
					return new BaseSkins.DiscountPaymentTypesChoiceItem.Ios(storage, data);
				}
				if (value == "android")
				{
					TypesType = BaseSkins.DiscountPaymentTypesChoiceItem.TypesE.Android;
					return new BaseSkins.DiscountPaymentTypesChoiceItem.Android(storage, data);
				}
				return null;
			}

			public virtual bool DiscountPaymentTypesIsIos()
			{
				return TypesType == BaseSkins.DiscountPaymentTypesChoiceItem.TypesE.Ios;
			}

			public virtual bool DiscountPaymentTypesIsAndroid()
			{
				return TypesType == BaseSkins.DiscountPaymentTypesChoiceItem.TypesE.Android;
			}

			public virtual BaseSkins.DiscountPaymentTypesChoiceItem.Ios DiscountPaymentTypesAsIos()
			{
				return DiscountPaymentTypes as BaseSkins.DiscountPaymentTypesChoiceItem.Ios;
			}

			public virtual BaseSkins.DiscountPaymentTypesChoiceItem.Android DiscountPaymentTypesAsAndroid()
			{
				return DiscountPaymentTypes as BaseSkins.DiscountPaymentTypesChoiceItem.Android;
			}
			
			
			public class Ios: ContentEntity
			{
				public Storage Storage;
				
				
				public readonly string RateId;		
				
				
				
				public Ios(Storage storage, Dictionary<string, object> data)
				{
				
					this.Storage = storage;
					
					
					GetValues jsonGetValues = new GetValues(null, data);
					
					
			
			
        			RateId = jsonGetValues.GetString("rateId", string.Empty).Replace("\\n","\n");
        
        
        
        	
			
                
				}// END constructor
				
			   
			}			
			
			public class Android: ContentEntity
			{
				public Storage Storage;
				
				
				public readonly string RateId;		
				
				
				
				public Android(Storage storage, Dictionary<string, object> data)
				{
				
					this.Storage = storage;
					
					
					GetValues jsonGetValues = new GetValues(null, data);
					
					
			
			
        			RateId = jsonGetValues.GetString("rateId", string.Empty).Replace("\\n","\n");
        
        
        
        	
			
                
				}// END constructor
				
			   
			}			
			
			 
		}			
		
	}
}
