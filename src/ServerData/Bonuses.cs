/*
 * Parses a bonus table: its type, a behaviour and a list of Element entries, each with a chance,
 * restrictions and one Bonus payload. Element exposes its payload through IReward, so code that
 * reads IReward can handle a single element. GetGuaranteedExp sums skill experience for tables
 * whose behaviour is each, and GetWeaponsAndArmors walks the table and any nested tables it links
 * to, collecting weapon and armour items.
 */
using System;
using Assets.Scripts.Common;

namespace ServerData
{
    public class Bonuses : ContentEntity
    {
        public enum TypeE
        {
            store,
            pve,
            pvp,
            raid,
            survival,
            item,
            threshold,
            bonus,
            quest,
            promo,
            None = int.MaxValue
        }

        public enum BehaviourE
        {
            each,
            weight,
            chance,
            None = int.MaxValue
        }
        
        public Storage Storage;

        public readonly int Id; //: "id": 28,

        public readonly TypeE Type; //: "type": "store",
        public readonly BehaviourE Behaviour; //: "behaviour": "chance",
        public readonly int Limited; //: "limited": 2,
        public System.Collections.Generic.List<Element> Elements;//: [

        public Bonuses(Storage storage, System.Collections.Generic.Dictionary<string, object> data)

        {
            Storage = storage;

            var values = new JsonUtils.GetValues(null, data);

            values.Get(out Id, "id");

            // Both enums are read by ParseEnum with None as the fallback.
            Type = data.ParseEnum("type", TypeE.None);
            Behaviour = data.ParseEnum("behaviour", BehaviourE.None);

            values.Get(out Limited, "limited");

            //---------------------------------------------
            Elements = InitArrayElements(storage, data.GetList("elements"));
        }

        public class Element : ContentEntity, IReward
        {
            public Storage Storage;
              
              			//{
              			//chance: 20,
              			//restrictions: [],
              			//data: {
              				//type: "bonus",
              				//bonus: 1229
              			//}
              //},
              
              public readonly int Chance;
              public System.Collections.Generic.List<RestrictionType> Restrictions;
              public readonly Bonus Data;

              public Element(Storage storage, System.Collections.Generic.Dictionary<string, object> data)

              {
                  Storage = storage;

                  var values = new JsonUtils.GetValues(null, data);

                  values.Get(out Chance, "chance");
                  
            //---------------------------------------------
                  Restrictions = InitArrayRestrictions(storage, data.GetList("restrictions"));
                  // data is a nested object parsed into one Bonus; the IReward members below all
                  // read it.
                  Data = new Bonus(Storage, GetHash(data, "data"));
              }

              /// <summary>
              /// The IReward members read the element's single bonus; an element is never special.
              /// </summary>
              bool IReward.Special { get { return false; } }

              /// <summary>
              /// Wraps the single payload in a new list on each read.
              /// </summary>
              System.Collections.Generic.List<Bonus> IReward.Bonus { get { return new System.Collections.Generic.List<Bonus> { Data }; } }

              /// <summary>
              /// Item and Money return null unless the payload is of that kind; Premium and Guard
              /// return DataAsPremium and DataAsGuard with no kind check.
              /// </summary>
              Item IReward.Item { get { return Data.DataIsItem() ? Data.DataAsItem().Id : null; } }

              MoneyType IReward.Money { get { return Data.DataIsMoney() ? Data.DataAsMoney().Data.MoneyType : null; } }

              Bonus.Premium IReward.Premium { get { return Data.DataAsPremium(); } }

              Bonus.Guard IReward.Guard { get { return Data.DataAsGuard(); } }

              int IReward.Count
              {
                  get
                  {
                      // Count is the item count for items, the money amount for money, and 0 for
                      // any other kind.
                      if (Data.DataIsItem())
                      {
                          return Data.DataAsItem().Count;
                      }

                      return Data.DataIsMoney() ? Data.DataAsMoney().Data.Money : 0;
                  }
              }

              private System.Collections.Generic.List<RestrictionType> InitArrayRestrictions(Storage storage, System.Collections.Generic.List<object> data)
              {
                  System.Collections.Generic.List<RestrictionType> result = new System.Collections.Generic.List<RestrictionType>();
                  foreach (var obj in data)
                  {
                      result.Add(new RestrictionType(storage, obj as System.Collections.Generic.Dictionary<string, object>));
                  }

                  return result;
              }
        }
        
        public int GetGuaranteedExp()
        {
            // Only tables with behaviour each contribute; weight, chance and None return 0.
            if (Behaviour != BehaviourE.each)
            {
                return 0;
            }
            
            var	result = 0;
	
            foreach (var bonus in Elements)
            {
                // Elements whose DataAsSkill is null are skipped; every other element adds its
                // GetAddExp.
                var	skill =	bonus.Data.DataAsSkill();
                if (skill != null)
                {
                    result += skill.GetAddExp();
                }
            }

            return result;
        }
        
        public System.Collections.Generic.List<Item> GetWeaponsAndArmors()
        {
            var list = new System.Collections.Generic.List<Item>();
            // Collects from every element regardless of chance, behaviour or restrictions, and
            // keeps duplicates.
            GetWeaponListRecursive(this, ref list);
            return list;
        }

        private void GetWeaponListRecursive(Bonuses bonus, ref System.Collections.Generic.List<Item> list)
        {
            // Depth-first: items from a nested table are added where the element that links to it
            // sits. Example: [sword, link to a table holding [helmet], shield] gives sword,
            // helmet, shield. Items that are neither weapon nor armour are skipped.
            foreach (var bonusRoot in bonus.Elements)
            {
                if (bonusRoot.Data.DataIsItem())
                {
                    if (bonusRoot.Data.DataAsItem().Id.IsWeapon() ||
                        bonusRoot.Data.DataAsItem().Id.IsArmor())
                    {
                        list.Add(bonusRoot.Data.DataAsItem().Id);
                    }
                }
                else if (bonusRoot.Data.DataIsBonus())
                {
                    GetWeaponListRecursive(bonusRoot.Data.DataAsBonus().Bonus, ref list);
                }
            }
        }
        
        private System.Collections.Generic.List<Element> InitArrayElements(Storage storage, System.Collections.Generic.List<object> data)
        {
            System.Collections.Generic.List<Element> result = new System.Collections.Generic.List<Element>();
            // Each entry is cast with as, so a non-object entry reaches the Element constructor as
            // null.
            foreach (var obj in data)
            {
                result.Add(new Element(storage, obj as System.Collections.Generic.Dictionary<string, object>));
            }

            return result;
        }
    }
}
