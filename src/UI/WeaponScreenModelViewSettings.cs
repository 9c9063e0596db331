/*
 * Pairs two ScreenModelViewSettings on the same object, one for the regular weapon view and one
 * for weapon offers. Each ApplyTo overload pushes its own set through ForceApplySettings. Setting
 * PrefabPath writes the same path to both sets.
 */
using UnityEngine;

namespace UI
{
  [RequireComponent(typeof(ScreenModelViewSettings))]
  public class WeaponScreenModelViewSettings : MonoBehaviour
  {
    [SerializeField] private ScreenModelViewSettings _commonSettings;

    [SerializeField] private ScreenModelViewSettings _weaponOfferSettings;

    public string PrefabPath
    {
      set
      {
        CommonSettings.PrefabPath = value;
        WeaponOfferSettings.PrefabPath = value;
      }
    }

    public ScreenModelViewSettings CommonSettings
    {
      get { return _commonSettings; }
    }

    public ScreenModelViewSettings WeaponOfferSettings
    {
      get { return _weaponOfferSettings; }
    }

    public void ApplyTo(BaseWeaponModelController controller)
    {
      controller.ForceApplySettings(CommonSettings);
    }

    public void ApplyTo(OfferBaseWeaponModelController controller)
    {
      controller.ForceApplySettings(WeaponOfferSettings);
    }

    [ContextMenu("Initialize")]
    private void InitializeSettings()
    {
      // Runs from the inspector context menu. If offer settings already exist, nothing changes.
      // Otherwise the existing component becomes the common set, and a new component copied from
      // it becomes the offer set.
      if (WeaponOfferSettings != null)
      {
        return;
      }

      _commonSettings = GetComponent<ScreenModelViewSettings>();
      _weaponOfferSettings = gameObject.AddComponent<ScreenModelViewSettings>();
      WeaponOfferSettings.CopyFrom(CommonSettings);
    }
  }
}
