using ServerSide;
using UnityEngine;

namespace UI.Screens.PlayerProfile
{
    public interface IItemInfo : IHasItem
    {
        Sprite LoadGradeImage();
        int Level { get; }
        int MaxLevel { get; }
        bool IsEquiped(UserInfo userInfo);
    }
}
