/*
 * Fills a fixed set of ResourcePriceItem slots from a list of required resources and hides the
 * unused slots. The shared all-resources flag is either given by the caller or built by
 * HasAllResources from per-resource affordability.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens
{
  public class ResourcePriceItemsController : MonoBehaviour
  {
    [SerializeField]
    ResourcePriceItem[] _resourcePriceItems;


    public void Initialize(List<UserInfo.MoneyCount> requiredResources)
    {
      var userInfo = UserInfo.GetUserInfo();
      var hasAllResource = HasAllResources(userInfo, requiredResources);
      Initialize(requiredResources, hasAllResource);
    }


    public void Initialize(List<UserInfo.MoneyCount> requiredResources, IUnityObservable<bool> hasAllResources)
    {

      int i = 0;
      // Fills as many slots as both the list and the array allow: 3 resources and 5 slots fill 0
      // to 2, while 6 resources and 5 slots leave the sixth out.
      for (int size = Mathf.Min(requiredResources.Count, _resourcePriceItems.Length); i < size; i++)
      {
        var priceItem = _resourcePriceItems[i];
        priceItem.gameObject.SetActive(true);
        priceItem.Initialize(requiredResources[i], hasAllResources);
      }

      // i carries over from the first loop, so only the remaining slots are hidden.
      for (int size = _resourcePriceItems.Length; i < size; i++)
      {
        _resourcePriceItems[i].gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Each resource maps required minus owned to true when it is zero or below, e.g. 40 required
    /// and 40 owned gives 0 and true; the flags are then combined with logical AND.
    /// </summary>
    public static IUnityObservable<bool> HasAllResources(UserInfo userInfo, List<UserInfo.MoneyCount> requiredResources)
    {
      //Скомбинируем тиккеры в общее поле
      return Observable.CombineLatest(
        //Подписавшись на каждый ресурс, проверим, что его хватает
        requiredResources.Select(requiredResource => SelectExtention.Select(
          Observable.CombineLatest(
            (rR, uR) => rR - uR,
            requiredResource.Count,
            userInfo.Money.Find(m => m.Code == requiredResource.Code).Count),
          diff => diff <= 0)),
        (a, b) => a && b);
    }
  }


  /// <summary>
  /// Serialized pair of a money code and a z rotation in degrees, read through
  /// IResourceItemRotationInfo by ResourceRotationHelper.
  /// </summary>
  [System.Serializable]
  public class ResourceRotationSettings : IResourceItemRotationInfo
  {

    [SerializeField]
    AdminInfo.MoneyCodes _code;

    [SerializeField]
    float _rotation;

    public AdminInfo.MoneyCodes Code
    {
      get
      {
        return _code;
      }
    }

    public float Rotation
    {
      get
      {
        return _rotation;
      }
    }
  }

  public static class ResourceRotationHelper
  {
    /// <summary>
    /// Each matching setting replaces the z angle and keeps x and y; if several match the last
    /// wins, and with none the rotation is unchanged.
    /// </summary>
    public static void Rotate(Transform resourceItem, AdminInfo.MoneyCodes code, IResourceItemRotationInfo[] settings)
    {
      for (int i = 0; i < settings.Length; ++i)
      {
        var setting = settings[i];

        if (setting.Code == code)
        {
          var euler = resourceItem.transform.rotation.eulerAngles;
          euler.z = setting.Rotation;
          resourceItem.transform.rotation = Quaternion.Euler(euler);
        }
      }
    }
  }
}
