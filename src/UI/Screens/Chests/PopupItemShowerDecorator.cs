/*
 * Extension methods that wrap a shower in one of several decorator classes, passing along the
 * chance, flags, name or reward state those classes take. Calls can be chained on one shower. Most
 * calls always add a new wrapper, but AsExclusiveItem and AsRewardedByPremiumItem return the
 * shower unchanged when their flag is false.
 */
namespace UI.Screens.Chests
{
    public static class PopupItemShowerDecorator
    {
        public static PopupItemShower AsChestItem(this PopupItemShower item, float chance, bool isExclusive, string itemName)
        {
            return new ChestItemDecorator(item, chance, isExclusive, itemName);
        }

        public static PopupItemShower AsExclusiveItem(this PopupItemShower item, bool isExclusive)
        {
            // A false flag adds no layer, so the chain continues with the same object.
            return isExclusive ? new ExclusiveItemDecorator(item) : item;
        }

        public static PopupItemShower AsHavePremiumItem(this PopupItemShower item)
        {
            return new PremiumItemDecorator(item);
        }

        public static PopupItemShower AsRewardState(this PopupItemShower item, PopupItemView.RewardState rewardState, bool hasText)
        {
            return new RewardStateItemDecorator(item, rewardState, hasText);
        }

        public static PopupItemShower AsRewardedByPremiumItem(this PopupItemShower item, bool byPremium)
        {
            return byPremium ? new ReceivedByPremiumItemDecorator(item) : item;
        }

        public static PopupItemShower AsRewardedByFakePremiumItem(this PopupItemShower item)
        {
            return new ReceivedByFakePremiumItemDecorator(item);
        }

        public static PopupItemShower WithoutCalculation(this PopupItemShower item)
        {
            return new ForceCalculationDecorator(item);
        }
    }
}
