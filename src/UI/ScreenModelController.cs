/*
 * Parents a screen's camera and applies view settings for a model. Initialize must be called first
 * with the camera. It parents the camera, applies settings from a ScreenModelViewSettings found
 * under this object (or the default camera settings if there is none), and subscribes to update
 * events. Each update event for this controller's ScreenType reapplies settings found under the
 * model view it sends, and Dispose removes that subscription. Subclasses can override how settings
 * are initialized, applied and updated.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI
{
  public class ScreenModelController : MonoBehaviour, IScreenModelController, IDisposable
  {
    public const string EVENT_UPDATE_SETTINGS = "ScreenModelSettingsController.eventUpdateSettints";

    [SerializeField]
    private ScreenType _screenType;

    [SerializeField]
    protected CameraSettings _defaultSettings;

    [SerializeField]
    private bool _applyParentTransform;

    [SerializeField]
    private Transform _cameraParent;

    private Camera _camera;

    private CompositeDisposable _subscriptions;

    public GameObject GameObject
    {
      get { return gameObject; }
    }

    public ScreenType ScreenType
    {
      get { return _screenType; }
    }

    public virtual void Initialize(Camera camera)
    {
      _camera = camera;
      UpdateCameraParent();
      InitializeCameraSettings();
      
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<ScreenType, GameObject>(EVENT_UPDATE_SETTINGS, OnUpdateSettingsEvent)
      };
    }

    protected virtual void InitializeCameraSettings()
    {
      var settings = gameObject.GetComponentInChildren<ScreenModelViewSettings>();
      if (settings != null)
      {
        ApplySettings(settings);
      }
      else
      {
        ApplyCameraSettings(_defaultSettings);
      }
    }

    private void UpdateCameraParent()
    {
      // Without a configured parent, the camera goes under the nearest ScreenModelView on this
      // object or its parents. That transform is kept for later calls.
      if (_cameraParent == null)
      {
        _cameraParent = gameObject.GetComponentInParent<ScreenModelView>().transform;
      }
      _camera.transform.parent = _cameraParent;
    }

    /// <summary>
    /// Optionally moves this object to the settings' parent position, lets the settings apply
    /// themselves, then applies their camera settings.
    /// </summary>
    protected virtual void ApplySettings(ScreenModelViewSettings settings)
    {
      if (_applyParentTransform)
      {
        transform.localPosition = settings.ParentLocalPosition;
      }
      
      settings.Apply();
      ApplyCameraSettings(settings.CameraSettings);
    }

    protected void ApplyCameraSettings(CameraSettings settings)
    {
      settings.ApplyToCamera(_camera);
    }

    protected virtual void UpdateSettings(GameObject modelView)
    {
      // Unlike initialization, a model view without settings leaves the current camera state
      // unchanged.
      var settings = modelView.GetComponentInChildren<ScreenModelViewSettings>();
      if (settings != null)
      {
        ApplySettings(settings);
      }
    }

    private void OnUpdateSettingsEvent(ScreenType screenType, GameObject modelView)
    {
      // Events for other screen types are ignored.
      if (screenType == _screenType)
      {
        UpdateSettings(modelView);
      }
    }

    public virtual void Dispose()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
