/*
 * Scales a HUD element by how far a world point is from the main camera and by the player's zoom
 * state. Init either fixes the point or ties it to a unit whose position is re-read every
 * LateUpdate. Zoom events from the player controller switch between full size and zoomed-out size.
 */
using System;
using UI;
using UnityEngine;
using Yarx;

namespace GamePlay.BattleHUD
{
  public partial class FovScale : MonoBehaviour
  {
    private Vector3 _position;

    [SerializeField]
    private float _zoomOutScale = 0.5f;
    [SerializeField]
    private float _nearPlane = 15f;
    [SerializeField]
    private float _farPlane = 30f;
    [SerializeField]
    private float _farScale = 0.5f;

    private CompositeDisposable _subscriptions;
    private float _zoomedScale;
    private Unit _unit;
    private Canvas _canvas;
    private Camera _mainCamera;

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<float, ServerData.WeaponKinds>("PlayerController.ZoomIn", OnZoomedIn),
        CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", OnZoomOut)
      };
    }

    private void OnDisable()
    {
      _subscriptions.Dispose();
    }

    public void Init(Vector3 position, bool isZoomedIn)
    {
      _position = position;
      // Zoomed in keeps full size. Otherwise _zoomOutScale applies until the next zoom event.
      _zoomedScale = isZoomedIn ? 1f : _zoomOutScale;
    }

    public void Init(Unit unit, bool isZoomedIn)
    {
      _unit = unit;
      _zoomedScale = isZoomedIn ? 1f : _zoomOutScale;
    }

    private void OnZoomedIn(float fov, ServerData.WeaponKinds type)
    {
      _zoomedScale = 1f;
    }

    private void OnZoomOut()
    {
      _zoomedScale = _zoomOutScale;
    }

    private void LateUpdate()
    {
      var canvas = GetCanvas();
      if (canvas == null)
      {
        return;
      }

      var uiCamera = canvas.worldCamera;
      if (uiCamera != null)
      {
        if (_unit != null)
        {
          _position = _unit.transform.position;
        }
        var distanceBetweenCameras = (_position - GetMainCamera().transform.position).magnitude;
        var distanceBetweenPlanes = _farPlane - _nearPlane;
        float t;
        // Equal planes would divide by zero, so the far scale is used outright.
        if (distanceBetweenPlanes < Mathf.Epsilon)
        {
          t = 1f;
        }
        else
        {
          t = (Mathf.Clamp(distanceBetweenCameras, _nearPlane, _farPlane) - _nearPlane) / (_farPlane - _nearPlane);
        }

        // With near 15, far 30 and a distance of 20, t is 1/3 and the lerp gives about 0.83.
        // Zoomed out at 0.5, that becomes about 0.42, and the console flag multiplies the result
        // by 4.
        var newScale = _zoomedScale * Mathf.Lerp(1f, _farScale, t) * (UI.ConsoleManager.ShouldUpScaleDamageLabels ? 4 : 1);

        transform.localScale = new Vector3(newScale, newScale, newScale);
      }
    }

    private Canvas GetCanvas()
    {
      // The canvas and the main camera are looked up once and then cached.
      return _canvas ?? (_canvas = GetComponentInParent<Canvas>());
    }

    private Camera GetMainCamera()
    {
      return _mainCamera ?? (_mainCamera = Camera.main);
    }
  }
}
