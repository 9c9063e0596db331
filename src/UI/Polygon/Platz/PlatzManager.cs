using System.Linq;
using ServerData;
using ServerSide;

namespace UI.Polygon.Platz
{
    /// <summary>
    /// Platz slot rules. The base level opens as many slots as its level lists squads.
    /// </summary>
    public static class PlatzManager
    {
        public static bool EnoughtBaseLevel(int slotIndex)
        {
            var baseLevel = UserInfo.GetUserInfo().BaseLevel.CurrentValue;
            var baseLevelInfo = Storage.GetStorage().BaseLevels.Values.FirstOrDefault(bl => bl.Level == baseLevel);
            return baseLevelInfo != null && slotIndex < baseLevelInfo.Squads.Count;
        }
    }
}
