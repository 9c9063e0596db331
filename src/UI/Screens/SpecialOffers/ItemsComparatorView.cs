/*
 * Fills a side-by-side comparison: the right view shows the offered item and the left view shows
 * the user's current equivalent. That equivalent is the companion, the last selected weapon of the
 * same type, or the armor. When no equivalent exists, both sides show the offered item.
 */
using ServerData;
using ServerSide;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
  public class ItemsComparatorView : MonoBehaviour
  {
    [SerializeField] private ComparableItemView _leftItemView;
    [SerializeField] private ComparableItemView _rightItemView;

    public void Initialize(IItemInfo item)
    {
      var leftItem = GetLeftItem(item);

      _leftItemView.Initialize(leftItem ?? item);
      _rightItemView.Initialize(item);
    }

    private IItemInfo GetLeftItem(IItemInfo itemInfo)
    {
      var userInfo = UserInfo.GetUserInfo();

      if (itemInfo.Item.IsCompanion())
      {
        return userInfo.Companion;
      }

      if (itemInfo.Item.IsWeapon())
      {
        var weaponType = itemInfo.Item.TypeAsWeapon().Kind.Type;
        return userInfo.LastSelectedWeapons.GetLastWeaponInfo(weaponType);
      }

      if (itemInfo.Item.IsArmor())
      {
        return userInfo.Armor;
      }

      return null;
    }
  }
}
