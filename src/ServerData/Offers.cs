/*
 * Builds one purchasable offer from a parsed JSON dictionary. It holds the offer's texts, its
 * regular and discounted prices, bonuses, restrictions and per-platform store entries. The
 * constructor reads single values through JsonUtils.GetValues and turns each JSON array into a
 * typed list through a private InitArray helper, passing the shared Storage down to every element.
 * The dialog NPC and the dialog are kept as integer ids and resolved against Storage only when
 * their properties are read. Sku and DiscountSku take the first Android entry from the matching
 * payment list and cache its rate id on first read.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class Offers : ContentEntity
    {
        /// <summary>
        /// Content store handed to every nested element; the From and Dialog properties resolve
        /// their ids against it.
        /// </summary>
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly string Icon;
        public readonly string BigPicture;
        /// <summary>
        /// Raw dialog NPC id; it becomes an object only through the From property.
        /// </summary>
        private readonly int _From;
        /// <summary>
        /// Raw dialog id, resolved through the Dialog property.
        /// </summary>
        private readonly int _Dialog;
        public List<Money> Price;
        public List<Money> DiscountPrice;
        public List<PaymentTypesChoiceItem> PaymentTypes;
        public List<DiscountPaymentTypesChoiceItem> DiscountPaymentTypes;
        public List<Bonus> Bonus;
        public readonly int Order;
        public readonly bool HideIosPromoPayment;

        public List<RestrictionType> Restrictions;
        
        /// <summary>
        /// Cache for Sku: null until the first read, then the Android rate id or an empty string,
        /// so the search runs once per instance.
        /// </summary>
        private string _sku;
        private string _discountSku;

        public Offers(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            // Each Get call writes the value found under the key into the out field, using the
            // third argument as the fallback.
            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            // The two-character sequence backslash-n in server text becomes a real line break, so
            // an escaped "A\nB" shows on two lines; every string field read here gets the same
            // conversion.
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
            Icon = get.GetString("icon", string.Empty).Replace("\\n", "\n");
            BigPicture = get.GetString("bigPicture", string.Empty).Replace("\\n", "\n");
            get.Get(out _From, "from", 0);
            get.Get(out _Dialog, "dialog", 0);
            // Regular and discount prices come from separate JSON arrays and are kept as
            // independent lists.
            Price = InitArrayPrice(storage, JsonUtils.GetList<object>(data, "price"));
            DiscountPrice = InitArrayDiscountPrice(storage, JsonUtils.GetList<object>(data, "discountPrice"));
            // These lists are filled here, before Sku or DiscountSku can be read, since those
            // properties search them.
            PaymentTypes = InitArrayPaymentTypes(storage, JsonUtils.GetList<object>(data, "paymentTypes"));
            DiscountPaymentTypes = InitArrayDiscountPaymentTypes(storage, JsonUtils.GetList<object>(data, "discountPaymentTypes"));
            Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
            get.Get(out Order, "order", 0);
            Restrictions = InitArrayRestrictions(storage, JsonUtils.GetList<object>(data, "restrictions"));
            get.Get(out HideIosPromoPayment, "hideIosPromoPayment", false);
        }

        /// <summary>
        /// The item of the first item bonus, or null when the offer gives no item.
        /// </summary>
        public Item GetItemFromBonus()
        {
            // Find returns the first bonus whose DataIsItem is true, or null when none match, as
            // with an empty list.
            var itemBonus = Bonus.Find(bonus => bonus.DataIsItem());
            return itemBonus != null ? itemBonus.DataAsItem().Id : null;
        }

        /// <summary>
        /// True only when the first item bonus exists and its item reports IsCompanion; later item
        /// bonuses are not checked.
        /// </summary>
        public bool IsCompanionBonus()
        {
            var item = GetItemFromBonus();
            return item != null && item.IsCompanion();
        }
        
            /// <summary>
            /// Resolved through GetFrom against Storage.DialogNpcs on every access; nothing is
            /// cached, so the result follows the current contents of Storage.
            /// </summary>
            public DialogNpcs From { get { return GetFrom(Storage.DialogNpcs, _From, "From"); } }
            public Dialogs Dialog { get { return GetFrom(Storage.Dialogs, _Dialog, "Dialog"); } }

        #region Arrays Init

        /// <summary>
        /// Maps the JSON array to a list in source order, one element per entry; an entry that is
        /// not a Dictionary&lt;string, object&gt; reaches the Money constructor as null through the
        /// as cast.
        /// </summary>
        private List<Money> InitArrayPrice(Storage storage, List<object> data)
        {
            var list = new List<Money>();

            foreach (object anonymousData in data)
                list.Add(new Money(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Same mapping as InitArrayPrice, applied to the discountPrice array.
        /// </summary>
        private List<Money> InitArrayDiscountPrice(Storage storage, List<object> data)
        {
            var list = new List<Money>();

            foreach (object anonymousData in data)
                list.Add(new Money(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Each entry becomes a PaymentTypesChoiceItem whose choice field decides whether an iOS or
        /// an Android payload is built.
        /// </summary>
        private List<PaymentTypesChoiceItem> InitArrayPaymentTypes(Storage storage, List<object> data)
        {
            var list = new List<PaymentTypesChoiceItem>();

            foreach (object anonymousData in data)
                list.Add(new PaymentTypesChoiceItem(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Same as InitArrayPaymentTypes, but for the discount entries that feed DiscountSku.
        /// </summary>
        private List<DiscountPaymentTypesChoiceItem> InitArrayDiscountPaymentTypes(Storage storage, List<object> data)
        {
            var list = new List<DiscountPaymentTypesChoiceItem>();

            foreach (object anonymousData in data)
                list.Add(new DiscountPaymentTypesChoiceItem(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Bonus order is kept as in JSON, which matters because GetItemFromBonus takes the first
        /// item bonus.
        /// </summary>
        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            var list = new List<Bonus>();

            foreach (object anonymousData in data)
                list.Add(new Bonus(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        /// <summary>
        /// Restrictions keep JSON order; an empty array gives an empty list.
        /// </summary>
        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var list = new List<RestrictionType>();

            foreach (object anonymousData in data)
                list.Add(new RestrictionType(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        #endregion

        public string Sku
        {
            // The first read runs GetSku and stores the result. GetSku returns String.Empty rather
            // than null when there is no Android entry, so that outcome is cached too. Example:
            // paymentTypes [{choice: ios, rateId: x}, {choice: android, rateId: y}] gives y.
            get { return _sku ?? (_sku = GetSku(PaymentTypes)); }
        }

        public string DiscountSku
        {
            // Same caching as Sku, but over DiscountPaymentTypes, which carry their own rate ids.
            get { return _discountSku ?? (_discountSku = GetSku(DiscountPaymentTypes)); }
        }

        /// <summary>
        /// Generic over IOfferBankPaymentType so that the regular and discount entry types share
        /// one search.
        /// </summary>
        private static string GetSku<T>(List<T> paymentList) where T : IOfferBankPaymentType
        {

            // Find returns default(T), which is null for these class types, when no entry reports
            // Android; if several entries are Android, only the first counts.
            T PaymentGetter = paymentList.Find(item => item.PaymentTypesIsAndroid());

            if (PaymentGetter != null)
            {
                // AndroidRateId reads the Android payload directly. It is reached only after
                // PaymentTypesIsAndroid is true, and CreateTypes sets that flag together with the
                // payload.
                return PaymentGetter.AndroidRateId();
            }

            return String.Empty;
        }
        
        
        /// <summary>
        /// One entry of a paymentTypes array; its choice key selects which payload type is built
        /// from the same dictionary.
        /// </summary>
        public class PaymentTypesChoiceItem : IOfferBankPaymentType 
        {
            public enum TypesE
            {
                Ios,
                Android,
            }
    
    
            public Storage Storage;
            /// <summary>
            /// Holds an Ios or Android instance, or null; the As methods return it typed.
            /// </summary>
            public object PaymentTypes;
            /// <summary>
            /// Set only inside CreateTypes; if no payload was built, it keeps the enum's default
            /// value.
            /// </summary>
            public TypesE TypesType;
            /// <summary>
            /// Raw choice string, kept even when it matches neither known value.
            /// </summary>
            public string Choice;

			
            public PaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                PaymentTypes = CreateTypes(storage, data);
            }
					
		
            /// <summary>
            /// Reads data["choice"] with a direct cast, so a non-string value throws
            /// InvalidCastException. The same dictionary then goes to the payload constructor,
            /// which reads rateId from it. Returns null when choice is missing or is neither ios
            /// nor android.
            /// </summary>
            private object CreateTypes(Storage storage, Dictionary<string, object> data)
            {
                if (!data.ContainsKey("choice"))
                {
                    return null;
                }
			
                string key = (string) data["choice"];
                Choice = key;

                // The comparison is exact and case-sensitive, so "IOS" or "Android" build no
                // payload.
                if (key == "ios")
                {
                    TypesType = TypesE.Ios;
                    return new Ios(storage, data);
                }
			
                if (key == "android")
                {
                    TypesType = TypesE.Android;
                    return new Android(storage, data);
                }

                return null;
            }

            public virtual bool PaymentTypesIsIos()
            {
                return TypesType == TypesE.Ios;
            }
			
            public virtual bool PaymentTypesIsAndroid()
            {
                return TypesType == TypesE.Android;
            }
			
            /// <summary>
            /// Uses as, so it returns null instead of throwing when the payload is absent or is
            /// Android.
            /// </summary>
            public virtual Ios PaymentTypesAsIos()
            {
                return PaymentTypes as Ios;
            }
			        
            public virtual Android PaymentTypesAsAndroid()
            {
                return PaymentTypes as Android;
            }

            /// <summary>
            /// Dereferences the Android payload directly, so call it only when
            /// PaymentTypesIsAndroid is true.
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
            /// Payload for the ios choice; its rateId comes from the same dictionary that holds
            /// choice.
            /// </summary>
            public class Ios : ContentEntity
            {
                public Storage Storage;

                public readonly string RateId;

                public Ios(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var get = new JsonUtils.GetValues(null, data);
                    RateId = get.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }

            /// <summary>
            /// Payload for the android choice; GetSku returns its RateId as the offer's Sku.
            /// </summary>
            public class Android : ContentEntity
            {
                public Storage Storage;
                
                public readonly string RateId;

                public Android(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var get = new JsonUtils.GetValues(null, data);
                    RateId = get.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }
   
        }
        
                /// <summary>
                /// Same structure as PaymentTypesChoiceItem, for the discountPaymentTypes array,
                /// with its own nested Ios and Android types. The interface methods forward to the
                /// Discount-named ones so GetSku can search both kinds of list.
                /// </summary>
                public class DiscountPaymentTypesChoiceItem : IOfferBankPaymentType
        {
            public enum TypesE
            {
                Ios,
                Android,
            }
    
    
            public Storage Storage;
            public object DiscountPaymentTypes;
            public TypesE TypesType;
            public string Choice;

			
            public DiscountPaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                DiscountPaymentTypes = CreateTypes(storage, data);
            }
					
		
            /// <summary>
            /// Same rules as PaymentTypesChoiceItem.CreateTypes: choice must be a string, and only
            /// an exact ios or android builds a payload.
            /// </summary>
            private object CreateTypes(Storage storage, Dictionary<string, object> data)
            {
                if (!data.ContainsKey("choice"))
                {
                    return null;
                }
			
                string key = (string) data["choice"];
                Choice = key;

                if (key == "ios")
                {
                    TypesType = TypesE.Ios;
                    return new Ios(storage, data);
                }
			
                if (key == "android")
                {
                    TypesType = TypesE.Android;
                    return new Android(storage, data);
                }

                return null;
            }

            public virtual bool DiscountPaymentTypesIsIos()
            {
                return TypesType == TypesE.Ios;
            }
			
            public virtual bool DiscountPaymentTypesIsAndroid()
            {
                return TypesType == TypesE.Android;
            }
			
            public virtual Ios DiscountPaymentTypesAsIos()
            {
                return DiscountPaymentTypes as Ios;
            }
			        
            public virtual Android DiscountPaymentTypesAsAndroid()
            {
                return DiscountPaymentTypes as Android;
            }

            /// <summary>
            /// Interface member used by GetSku; forwards to the discount-specific check.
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
            /// Dereferences the Android payload; GetSku calls it only after the Android check
            /// passes.
            /// </summary>
            public string AndroidRateId()
            {
                return DiscountPaymentTypesAsAndroid().RateId;
            }
			        
            public string IosRateId()
            {
                return DiscountPaymentTypesAsIos().RateId;
            }

            public class Ios : ContentEntity
            {
                public Storage Storage;

                public readonly string RateId;

                public Ios(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var get = new JsonUtils.GetValues(null, data);
                    RateId = get.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }

            /// <summary>
            /// Payload whose RateId becomes the offer's DiscountSku.
            /// </summary>
            public class Android : ContentEntity
            {
                public Storage Storage;
                
                public readonly string RateId;

                public Android(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var get = new JsonUtils.GetValues(null, data);
                    RateId = get.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }
   
        }
    }
}
