/*
 * Answers the untouchable-rects request on the main command stream. The requester sends a
 * callback, which receives the screen-space rectangle of each configured RectTransform as seen
 * through the UI camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TouchBounds : MonoBehaviour
{
    public const string EVENT_GET_UNTOUCHABLE_SCREEN_RECTS = "TouchBounds.EventGetUntouchableScreenRects";
    
    [SerializeField]
    private List<RectTransform> _untouchableRectTransforms;
    
    [SerializeField]
    private Camera _uiCamera;

    private System.IDisposable _subscription;

    private void OnEnable() {
        _subscription = CommandsStreams.Main
            .Subscribe<System.Action<List<Rect>>>(EVENT_GET_UNTOUCHABLE_SCREEN_RECTS, Callback);
    }

    private void OnDisable() {
        Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscription);
    }

    private void Callback(System.Action<List<Rect>> onGetUntouchableScreenRects) {
        onGetUntouchableScreenRects?.Invoke(GetUntouchableScreenRects());
    }

    private List<Rect> GetUntouchableScreenRects() {
        return _untouchableRectTransforms.Select(GetScreenRect).ToList();
    }

    private Rect GetScreenRect(RectTransform rectTransform) {
        // GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is bottom-left
        // and index 2 is top-right. For a rotated RectTransform, the result is only the box
        // spanned by those two points.
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        var bottomLeft = WorldToScreenPoint(corners[0]);
        var topRight = WorldToScreenPoint(corners[2]);
        return Rect.MinMaxRect(bottomLeft.x, bottomLeft.y, topRight.x, topRight.y);
    }

    private Vector2 WorldToScreenPoint(Vector3 worldPoint) {
        return _uiCamera.WorldToScreenPoint(worldPoint);
    }
}
