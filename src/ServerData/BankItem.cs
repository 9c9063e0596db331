/*
 * Builds one shop offer from a parsed JSON dictionary: plain fields, a list of Bonus rewards and a
 * list of payment options. Each payment option becomes a Store, Video or Link payload depending on
 * its "platform" string. Each constructor here keeps the Storage it is given so that links and
 * other shared data can be looked up later. Sku scans the payment options once for the entry
 * matching GetCurrentPlatform and caches that rate id, so PaymentTypes must be complete before Sku
 * is first read. The Find methods return the first reward of a given kind from Bonus.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class BankItem : ContentEntity
    {
        /// <summary>
        /// None is the fallback handed to ParseEnum for Location; int.MaxValue keeps it apart from
        /// the listed values.
        /// </summary>
        public enum LocationE
        {
            bank,
            game,
            top,
            @event,
            mining,
            None = int.MaxValue
        }

        public enum TypeE
        {
            common,
            oneTimeOffer,
            premium,
            None = int.MaxValue
        }

        /// <summary>
        /// Cache for Sku: null means not yet computed, and an empty string means computed with no
        /// matching payment option.
        /// </summary>
        private string _sku;

        public Storage Storage;

        public readonly int Id; //: "id": 4,
        public readonly string Title; //: "title"
        public readonly LocationE Location; //: "location": "bank",
        public readonly int Slot; //: "slot": 0,
        public readonly string Picture; //: "picture": "bldrx2:prf_cb1",
        public readonly int PicturePosition; //: "picturePosition": 1,
        public readonly bool Hot; //: "hot": false,

        public readonly TypeE Type; //: "type": "common",
        //    : "bonus": [

        public List<Bonus> Bonus;
        public List<PaymentTypesChoiceItem> PaymentTypes;
        
        //]

        public BankItem(Storage storage, Dictionary<string, object> data)

        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);

            values.Get(out Id, "id");
            // Server text stores line breaks as a backslash followed by n; Replace turns them into
            // real newlines, and Picture gets the same treatment.
            Title = values.GetString("title").Replace("\\n", "\n");
            // Location and Type are read straight from the dictionary by ParseEnum, with None
            // passed as the fallback.
            Location = data.ParseEnum("location", LocationE.None);
            values.Get(out Slot, "slot");
            Picture = values.GetString("picture").Replace("\\n", "\n");
            values.Get(out PicturePosition, "picturePosition");
            values.Get(out Hot, "hot");

            Type = data.ParseEnum("type", TypeE.None);

            //---------------------------------------------
            Bonus = InitArrayBonus(storage, data.GetList("bonus"));
            // Both lists are built in "bonus" and "paymentTypes" array order, and that order
            // decides which entry the Find methods and Sku pick first.
            PaymentTypes = InitArrayPaymentTypes(storage, data.GetList("paymentTypes"));
        }

        /// <summary>
        /// One payment option. PaymentTypes is typed object, so callers test ItemsType with an Is
        /// method and then cast with the matching As method.
        /// </summary>
        public class PaymentTypesChoiceItem
        {
            public enum ItemsE
            {
                Ios,
                Android,
                Video,
                Link
            }

            public Storage Storage;
            public object PaymentTypes;
            public ItemsE ItemsType;
            public string Platform;

            public PaymentTypesChoiceItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                // CreateItems also sets Platform and ItemsType, so both are filled only through
                // this call.
                PaymentTypes = CreateItems(storage, data);
            }

            private object CreateItems(Storage storage, Dictionary<string, object> data)
            {
                // With no platform key, or a value that none of the four strings below matches,
                // PaymentTypes stays null and ItemsType keeps its default, the first member Ios.
                if (!data.ContainsKey("platform"))
                {
                    return null;
                }

                var platform = (string) data["platform"];
                Platform = platform;

                // ios and android build the same Store class, so only ItemsType tells them apart.
                // String == is exact and case-sensitive, so "iOS" matches nothing.
                if (platform == "ios")
                {
                    ItemsType = ItemsE.Ios;
                    return new Store(storage, data);
                }

                if (platform == "android")
                {
                    ItemsType = ItemsE.Android;
                    return new Store(storage, data);
                }

                if (platform == "video")
                {
                    ItemsType = ItemsE.Video;
                    return new Video(storage, data);
                }

                if (platform == "link")
                {
                    ItemsType = ItemsE.Link;
                    return new Link(storage, data);
                }

                return null;
            }
            
            public virtual bool PaymentTypesIsIos()
            {
                return ItemsType == ItemsE.Ios;
            }

            public virtual bool PaymentTypesIsAndroid()
            {
                return ItemsType == ItemsE.Android;
            }

            public virtual bool PaymentTypesIsVideo()
            {
                return ItemsType == ItemsE.Video;
            }

            public virtual bool PaymentTypesIsLink()
            {
                return ItemsType == ItemsE.Link;
            }
            
            /// <summary>
            /// Ios and Android both cast to Store, so either method returns the Store of an item of
            /// either platform; check the Is method first. Every As method returns null when
            /// PaymentTypes is another class or null.
            /// </summary>
            public virtual Store PaymentTypesAsIos()
            {
                return PaymentTypes as Store;
            }

            public virtual Store PaymentTypesAsAndroid()
            {
                return PaymentTypes as Store;
            }

            public virtual Video PaymentTypesAsVideo()
            {
                return PaymentTypes as Video;
            }

            public virtual Link PaymentTypesAsLink()
            {
                return PaymentTypes as Link;
            }


            public class Store : ContentEntity
            {
                public Storage Storage;

                //"ios": {
                public readonly string RateId; //: "rateId"

                public Store(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);

                    // This is the value Sku returns when the option matches the current platform.
                    RateId = values.GetString("rateId").Replace("\\n", "\n");
                }
            }

            public class Video : ContentEntity
            {
                public Storage Storage;

                //video {
                public readonly TimeSpan Cooldown; //: "cooldown": 1800

                public Video(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);

                    // cooldown is given in seconds, so 1800 becomes 30 minutes; 0 is passed to
                    // JsonGetIntAlways as the fallback.
                    Cooldown = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("cooldown", data, 0));
                }
            }

            public class Link : ContentEntity
            {
                public Storage Storage;

                //link {
                public Links Address
                {
                    get
                    {
                        // Resolved on every read by scanning Storage.Links for the first entry
                        // whose Url equals the stored address string; null when none matches.
                        foreach (var link in Storage.Links)
                        {
                            if (link.Value.Url == _Address)
                            {
                                return link.Value;
                            }
                        }

                        return null;
                    }
                }

                private readonly string _Address; //: "address": "vk_group"

                public Link(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var values = new JsonUtils.GetValues(null, data);

                    values.Get(out _Address, "address");
                }
            }
        }

        /// <summary>
        /// Returns Android unconditionally, so Sku only ever picks Android Store entries.
        /// </summary>
        public static PaymentTypesChoiceItem.ItemsE GetCurrentPlatform()
        {
            return PaymentTypesChoiceItem.ItemsE.Android;
        }
        
        public string Sku
        {
            get
            {
                if (_sku != null)
                {
                    return _sku;
                }
                
                // Set before the search so that an offer with no matching option caches the empty
                // string, and later reads skip the loop.
                _sku = string.Empty;

                var platform = GetCurrentPlatform();
                // Only the first option whose ItemsType equals the platform is used; the break
                // after the switch ends the loop there. Example: options [video, android with
                // rateId X, android with rateId Y] give X.
                foreach (var item in PaymentTypes)
                {
                    if (item.ItemsType != platform)
                    {
                        continue;
                    }

                    switch (item.ItemsType)
                    {
                        case PaymentTypesChoiceItem.ItemsE.Ios:
                            _sku = item.PaymentTypesAsIos().RateId;
                            break;
                        case PaymentTypesChoiceItem.ItemsE.Android:
                            _sku = item.PaymentTypesAsAndroid().RateId;
                            break;
                    }

                    break;
                }

                return _sku;
            }
        }
        public Money.MoneyStruct FindMoneyBonus()
        {
            // Returns the MoneyStruct held by the first money reward in Bonus order, or null when
            // there is none.
            var found = Bonus.Find(bonus => bonus.DataIsMoney());
            return found != null ? found.DataAsMoney().Data : null;
        }

        public Item FindItemBonus()
        {
            var found = Bonus.Find(bonus => bonus.DataIsItem());
            // Returns the Item referenced by the first item reward, taken from its Id member; null
            // when no reward is an item.
            return found != null ? found.DataAsItem().Id : null;
        }

        /// <summary>
        /// Returns the first free chest opening bonus, or null when the offer holds none.
        /// </summary>
        public Bonus.FreeChestOpen FindFreeChestOpenBonus()
        {
            var found = Bonus.Find(bonus => bonus.DataIsFreeChestOpen());
            return found != null ? found.DataAsFreeChestOpen() : null;
        }

        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            List<Bonus> result = new List<Bonus>();
            // Each entry is cast with as, so an entry that is not a JSON object reaches the Bonus
            // constructor as null.
            foreach (var obj in data)
            {
                result.Add(new Bonus(storage, obj as Dictionary<string, object>));
            }

            return result;
        }

        private List<PaymentTypesChoiceItem> InitArrayPaymentTypes(Storage storage, List<object> data)
        {
            List<PaymentTypesChoiceItem> result = new List<PaymentTypesChoiceItem>();
            // Same casting as InitArrayBonus, applied to the payment options.
            foreach (var obj in data)
            {
                result.Add(new PaymentTypesChoiceItem(storage, obj as Dictionary<string, object>));
            }

            return result;
        }
    }
}
