/*
 * Describes a multioffer: its slots of reward group ids and the store payment entries it can be
 * bought through. Each payment entry reads a "choice" string and builds an iOS or Android part
 * that carries a rate id taken from the same dictionary. Sku is computed from the payment list and
 * cached. CompareTo orders offers by Num, so a sorted list runs from the lowest Num upward.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public class Multioffers : ContentEntity, IComparable<Multioffers>
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly int Num;

        public List<SlotsItem> Slots;

        public List<PaymentTypesChoiceItem> PaymentTypes;

        public Multioffers(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            Title = getValues.GetString("title", string.Empty).Replace("\\n", "\n");
            getValues.Get(out Num,             "num",              0);
            Slots = InitArraySlots(storage, JsonUtils.GetList<object>(data, "slots"));
            PaymentTypes = InitArrayPaymentTypes(storage, JsonUtils.GetList<object>(data, "paymentTypes"));
        }

        



        private List<SlotsItem> InitArraySlots(Storage storage, List<object> data)
        {
            var list = new List<SlotsItem>();

            foreach(var o in data)
            {
                list.Add(new SlotsItem(storage, o as Dictionary<string, object>));
            }

            return list;
        }

        private List<PaymentTypesChoiceItem> InitArrayPaymentTypes(Storage storage, List<object> data)
        {
            var list = new List<PaymentTypesChoiceItem>();

            foreach(var o in data)
            {
                list.Add(new PaymentTypesChoiceItem(storage, o as Dictionary<string, object>));
            }

            return list;
        }

        private string _sku;
        public string Sku
        {
            get 
            {
                // Computed from the payment list on first read; a null result is not cached, so
                // the next read computes it again.
                return _sku ?? (_sku = PaymentTypes.GetSku());
            }
        }

        /// <summary>
        /// Sorts ascending by Num, so offers with Num 3, 1 and 2 end up as 1, 2, 3. A null other
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(Multioffers other)
        {
            return Num.CompareTo(other.Num);
        }

        public class SlotsItem : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// Group ids for this slot, each cast from the raw list value.
            /// </summary>
            public List<int> Groups;

            public SlotsItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                var getValues = new JsonUtils.GetValues(null, data);

                Groups = InitArrayGroups(storage, JsonUtils.GetList<object>(data, "groups"));
            }

            



            private List<int> InitArrayGroups(Storage storage, List<object> data)
            {
                var list = new List<int>();

                foreach(var o in data)
                {
                    list.Add(JsonUtils.CastToInt(o));
                }

                return list;
            }
        }

        public class PaymentTypesChoiceItem : IOfferBankPaymentType
        {
            public Storage Storage;

            /// <summary>
            /// Holds an Ios or Android instance, or null when the choice is missing or
            /// unrecognised.
            /// </summary>
            public object PaymentTypes;
            public TypesE TypesType;

            public string Choice;

            public PaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                PaymentTypes = CreateTypes(storage, data);
            }

            /// <summary>
            /// Sets Choice and TypesType as side effects while building the payment part, so both
            /// are meaningful only after the constructor has run. A "choice" value that is not a
            /// string makes the cast throw InvalidCastException.
            /// </summary>
            private object CreateTypes(Storage storage, Dictionary<string, object> data)
            {
                if (!data.ContainsKey("choice"))
                    return null;
                var value = (string)data["choice"];

                Choice = value as string;

                switch (value)
                {
                    // Only the exact lowercase strings "ios" and "android" are recognised; any
                    // other value leaves PaymentTypes null and does not assign TypesType.
                    case "ios":
                        TypesType = TypesE.Ios;
                        return new Ios(storage, data);
                    
                    case "android":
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

            public virtual Ios PaymentTypesAsIos()
            {
                return PaymentTypes as Ios;
            }

            public virtual Android PaymentTypesAsAndroid()
            {
                return PaymentTypes as Android;
            }
            
            /// <summary>
            /// PaymentTypesAsAndroid returns null unless PaymentTypes holds an Android part, so
            /// calling this for any other choice throws NullReferenceException. IosRateId has the
            /// same precondition for iOS.
            /// </summary>
            public string AndroidRateId()
            {
                return PaymentTypesAsAndroid().RateId;
            }

            public string IosRateId()
            {
                return PaymentTypesAsIos().RateId;
            }
        
        
            public class Ios : ContentEntity
            {
                public Storage Storage;

                public readonly string RateId;

                public Ios(Storage storage, Dictionary<string, object> data)
                {
                    this.Storage = storage;

                    var getValues = new JsonUtils.GetValues(null, data);

                    // The rate id sits beside "choice" in the same dictionary, not in a nested
                    // hash.
                    RateId = getValues.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }
        
        
            public class Android : ContentEntity
            {
                public Storage Storage;

                public readonly string RateId;

                public Android(Storage storage, Dictionary<string, object> data)
                {
                    this.Storage = storage;

                    var getValues = new JsonUtils.GetValues(null, data);

                    RateId = getValues.GetString("rateId", string.Empty).Replace("\\n", "\n");
                }
            }

            /// <summary>
            /// Ios is 0, which is also the value TypesType holds before CreateTypes assigns it.
            /// </summary>
            public enum TypesE
            {
                Ios = 0,
                Android = 1
            }
        }
    }
}
