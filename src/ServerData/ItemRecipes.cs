/*
 * Describes a recipe that turns required pieces into an outcome item, and links it to the user's
 * inventory and to the screens where pieces are obtained. The constructor keeps item ids and
 * counts; Items resolves them to Item objects each time it is enumerated, and OutcomeItem resolves
 * through Storage. Most helper methods take the first entry of Items as the piece the recipe is
 * about, read its piece button target and branch on citadel versus box. With an empty items hash,
 * the First call in those methods throws InvalidOperationException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using UI.Screens;
using UI.Screens.Bank;
using UI.Screens.Chests;
using UI.Screens.FightPrepare.Coop.Shop;
using UI.Screens.PlayerProfile;

namespace ServerData
{
    public class ItemRecipes : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;

        private readonly int _OutcomeItem;
        
        public readonly int OutcomeCount;
        /// <summary>
        /// Maps required item id to required count, filled from the "items" hash; two keys that
        /// cast to the same int make Add throw ArgumentException.
        /// </summary>
        private Dictionary<int, int> _Items = new Dictionary<int, int>();
        
        public readonly bool GetQualityParams;

        public List<Money> BuyPrice;

        public ItemRecipes(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            Title = getValues.GetString("title", string.Empty).Replace("\\n", "\n");
            getValues.Get(out _OutcomeItem,    "outcomeItem",      0);
            getValues.Get(out OutcomeCount,    "outcomeCount",     0);
            foreach (var variable in GetHash(data, "items"))
            {
                _Items.Add(JsonUtils.CastToInt(variable.Key), JsonUtils.CastToInt(variable.Value));
            }
            
            getValues.Get(out GetQualityParams,  "getQualityParams",  false);
            BuyPrice = InitArrayBuyPrice(storage, JsonUtils.GetList<object>(data, "buyPrice"));
        }

        public Item OutcomeItem
        {
            get { return this.GetFrom(this.Storage.Items, _OutcomeItem, "OutcomeItem"); }
        }

        

        /// <summary>
        /// A lazy sequence: each enumeration looks every id up again in Storage.Items and pairs the
        /// found item with its count.
        /// </summary>
        public IEnumerable<KeyValuePair<Item, int>> Items
        {
            get
            {
                foreach (var item in _Items)
                    yield return new KeyValuePair<Item, int>(Utils.FirstOrDefaultValue(this.Storage.Items, x => x.Id == item.Key), item.Value);
            }
        }

        private List<Money> InitArrayBuyPrice(Storage storage, List<object> data)
        {
            var list = new List<Money>();

            foreach(var o in data)
            {
                list.Add(new Money(storage, o as Dictionary<string, object>));
            }

            return list;
        }

        /// <summary>
        /// With GetQualityParams the count comes from the outcome item's grade; otherwise it is the
        /// count of the first required entry, so an items hash of 101 to 30 gives 30.
        /// </summary>
        public int GetRequiredItemsCount()
        {
            if (GetQualityParams)
            {
                return OutcomeItem.GetRequredPiecesCountFromGrade();
            }
            var requiredItemInfo = Items.First();
            return requiredItemInfo.Value;
        }

        /// <summary>
        /// Returns how many of the first required item the user holds, so a user holding 12 gets
        /// 12. When the user has no entry for that item, the result is 0.
        /// </summary>
        public int GetCurrentRequiredItemsCount()
        {
            var userInfo = UserInfo.GetUserInfo();
            var requiredItemInfo = Items.First();
            var userItemInfo = userInfo.Items.FirstOrDefault(item => item.Id == requiredItemInfo.Key.Id);
            return userItemInfo == null ? 0 : userItemInfo.Count.CurrentValue;
        }

        public bool IsCollected()
        {
            var userInfo = UserInfo.GetUserInfo();
            return userInfo.HasItemAnywhere(OutcomeItem); 
        }
        
        /// <summary>
        /// For a citadel target, the chest screen is closed before the citadel store opens with
        /// this recipe, and closeTopScreen is passed only on that branch. Other target types do
        /// nothing.
        /// </summary>
        public void GoToItemReceivePlace(bool closeTopScreen)
        {
            var pieceItem = Items.First().Key.TypeAsPiece();

            switch (pieceItem.PieceButtonTargetsType)
            {
                case Item.PieceItem.PieceButtonTargetsE.PieceCitadel:
                    UIManager.CloseScreen(ScreenType.ChestScreen);
                    CitadelStore.OpenWithRecipe(this, closeTopScreen);
                    break;
                case Item.PieceItem.PieceButtonTargetsE.PieceBox:
                    var box = pieceItem.ButtonTargetAsPieceBox().Box;
                    var chestEvent = UserInfo.GetUserInfo().Events.ActiveChestEvent;
                    // The chest screen opens in event mode only when an active chest event exists,
                    // the box behaves as an event, and the two event ids match.
                    var isEvent = chestEvent != null && box.BehaviourIsEvent() && chestEvent.Id == box.BehaviourAsEvent().EventId.Id;
                    ChestBankView.OpenChestScreen(box.Id, true, isEvent);
                    break;
            }
        }
        
        /// <summary>
        /// Citadel targets need the citadel settings mission passed. Box targets need a non-null,
        /// Available box and then depend on its behaviour: event boxes need the matching active
        /// chest event, available boxes always pass, and condition boxes need the level window and
        /// the absence of the disappear item. Any other case returns false.
        /// </summary>
        public bool CanGoToReceivingPlace()
        {
            var pieceItem = Items.First().Key.TypeAsPiece();
            
            switch (pieceItem.PieceButtonTargetsType)
            {
                case Item.PieceItem.PieceButtonTargetsE.PieceCitadel:
                    return Storage.GetStorage().CitadelSettings.Mission.IsPassed(UserInfo.GetUserInfo());
                
                case Item.PieceItem.PieceButtonTargetsE.PieceBox:
                    var ch = pieceItem.ButtonTargetAsPieceBox().Box;
                    if (ch != null && ch.Available)
                    {
                        if (ch.BehaviourIsEvent())
                        {
                            var e = ch.BehaviourAsEvent().EventId;
                            var
                                eventChest = UserInfo.GetUserInfo()
                                    .Events.ActiveChestEvent;
                            return eventChest != null && eventChest.Id == e.Id;
                        }

                        if (ch.BehaviourIsAvailable())
                        {
                            return true;
                        }
                        if (ch.BehaviourIsConditions())
                        {
                            var c = ch.BehaviourAsConditions();
                            var level = UserInfo.GetUserInfo().Level.CurrentValue;
                            // The level window is half-open: with AppearLevel 5 and DissapearLevel
                            // 10, levels 5 to 9 pass and level 10 does not.
                            if (c.AppearLevel <= level && level < c.DissapearLevel)
                            {
                                return !UserInfo.GetUserInfo()
                                    .HasItemAnywhere(c.DissapearItemId);
                            }
                        }
                    }

                    return false;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Returns the citadel button phrase or the box title in upper case. It returns null when
        /// the box is missing or the target is of another type.
        /// </summary>
        public string GetRecipeButtonTitle()
        {
            var pieceItem = Items.First().Key.TypeAsPiece();
            
            switch (pieceItem.PieceButtonTargetsType)
            {
                case Item.PieceItem.PieceButtonTargetsE.PieceCitadel:
                    return GeneratorUtils.GetPhrase(Storage.GetStorage(), "SpecialOffer_ButtonCitadel");

                case Item.PieceItem.PieceButtonTargetsE.PieceBox:
                    var box = pieceItem.ButtonTargetAsPieceBox().Box;
                    if (box != null)
                    {
                        return box.Title.ToUpper();
                    }
                    break;
            }

            return null;
        }
        
        /// <summary>
        /// Without item info for the user, the outcome item's own class is shown; otherwise the
        /// next class is shown, falling back to the current class when there is no next one.
        /// </summary>
        public WeaponsClass GetShowedGrade()
        {
            var itemInfo = OutcomeItem.GetItemInfo();
            if (itemInfo == null)
                return OutcomeItem.Class();
            var currentClass = itemInfo.GetCurrentClass();
            var nextClass = itemInfo.GetNextClass();

            return nextClass ?? currentClass;
        }
    }
}
