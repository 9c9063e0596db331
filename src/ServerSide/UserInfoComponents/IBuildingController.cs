/*
 * Controls a building across its levels. It holds the current building as an observable value,
 * gives buildings and prices per level, checks the user level and technology needed to upgrade,
 * and can force a new building id.
 */
using ServerData;
using Yarx.Subjects;


namespace ServerSide.UserInfoComponents
{
    public interface IBuildingController
    {
        UnityBehavior<Building> CurrentBuilding { get; }
        void ForceUpdate(int newBuildingId);
        bool IsMaxLevel();
        Building GetBuilding(int buildingLevel);
        int GetCurrentLevel();
        Technology GetRequiredTechnology();
        bool IsUserLevelEnoughToUpgrade();
        bool IsTechnologyLearnedToUpgrade();
        bool IsUpgradeAvailable();
        bool ShowUpgradeNotification();
        bool CanBuyNext(bool showInsufficientWindow = false);
        System.Collections.Generic.List<Money> GetPrice(int buildingLevel);
    }
}
