/*
 * Drives the 3D preview on the weapon upgrade screen, switching between the player model and a
 * weapon-only view. While enabled it listens on the main command stream for two things: weapon
 * changes, which load the chosen item's model, and the preview-mode event, which swaps the two
 * roots. The subscriptions are disposed on disable. Every enable starts in player view.
 */
using System;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UI.Screens.FightPrepare;
using UI.Screens.Helicopters;
using UnityEngine;
using Yarx;

namespace UI
{
  public class UpgradeWeaponModelController : BaseWeaponModelController
  {
    public const string EVENT_SET_PREVIEW_MODE = "UpgradeWeaponModelController.SetPreviewMode";

    [SerializeField] protected WeaponModelLoader _weaponLoader;

    [SerializeField] private GameObject _weaponRoot;

    [SerializeField] private GameObject _playerRoot;
    [SerializeField] private GameObject _blake;

    private CompositeDisposable _subscriptions;

    public void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
          CommandsStreams.Main.Subscribe<WeaponInfo>("MenuUnit.changeWeapon", ShowWeapon),
          CommandsStreams.Main.Subscribe<bool>(EVENT_SET_PREVIEW_MODE, SetPreviewMode)
      };

      var model = _blake.GetComponent<PlayerModelLoader>();

      if (model != null)
      {
        // Gives the player model loader this screen's root as its UI placeholder transform;
        // skipped when _blake has no PlayerModelLoader.
        model.TransformForUiPlaceholder = _playerRoot.transform;
      }

      SetPreviewMode(false);
    }

    protected override void InitializeCameraSettings()
    {
      ApplyCameraSettings(_defaultSettings);

      // Passing false keeps _blake's local position, rotation and scale, so it sits relative to
      // the player root rather than keeping its old world pose.
      _blake.transform.SetParent(_playerRoot.transform, false);
      // Renderers on every child are switched on, whatever state they were left in.
      _blake.ForEachChild<Renderer>(childRenderer => { childRenderer.enabled = true; });
    }

    private void SetPreviewMode(bool isPreview)
    {
      // Exactly one root is active: the weapon root in preview mode, the player root otherwise.
      _playerRoot.SetActive(!isPreview);
      _weaponRoot.SetActive(isPreview);
    }

    private void ShowWeapon(WeaponInfo weaponInfo)
    {
      _weaponLoader.LoadWeapon(weaponInfo.Item.Id);
    }

    private void OnDisable()
    {
      _subscriptions.DisposeAndSetNull();
    }
  }
}
