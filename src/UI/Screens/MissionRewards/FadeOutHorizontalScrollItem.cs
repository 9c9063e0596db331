/*
 * Fades a scroll item's CanvasGroup as it crosses the edges of the view. Each frame, Update
 * compares the item's world-space horizontal extent with the view extent captured in Initialize.
 */
using UnityEngine;

namespace UI.Screens.MissionRewards {
  public class FadeOutHorizontalScrollItem : MonoBehaviour {
    [SerializeField]
    private float _width = 350f;

    [SerializeField]
    private float _alphaAtRightEndVieport = .6f;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    private Position _viewWorldPosition;
    private RectTransform _rectTransform;
    private Vector3[] tempCorners = new Vector3[4];

    public void Initialize(RectTransform viewRect) {
      // Scales the width to world units in place, so calling Initialize twice would scale it
      // twice.
      _width *= transform.lossyScale.x;
      _rectTransform      = transform as RectTransform;
      _viewWorldPosition  = GetHorizontalWorldPosition(viewRect);
    }

    private Position GetHorizontalWorldPosition(RectTransform rect) {
      var result = new Position();

      rect.GetWorldCorners(tempCorners);
      result.Right = float.MinValue;
      result.Left = float.MaxValue;
      foreach (var worldPos in tempCorners) {
        result.Right = Mathf.Max(result.Right, worldPos.x);
        result.Left = Mathf.Min(result.Left, worldPos.x);
      }
      return result;
    }

    private void Update() {
      var itemPosition = GetHorizontalWorldPosition(_rectTransform);
      // The right fade starts _width × (1 − end alpha) inside the view edge, so alpha reaches the
      // configured value exactly at the edge. With 350 and 0.6 the line is 140 inside, and at the
      // edge the alpha is 1 − 140/350 = 0.6.
      var viewRightEndAlphaLine = _viewWorldPosition.Right - _width * (1f - _alphaAtRightEndVieport);
      if (itemPosition.Left < _viewWorldPosition.Left) {
        // On the left, alpha is 1 when the item's left edge is at the view edge and falls to 0 one
        // width further out.
        float itemLeftEndTransparentLine = _viewWorldPosition.Left - _width;
        _canvasGroup.alpha = Mathf.Clamp01((itemPosition.Left - itemLeftEndTransparentLine) / _width);
      } else if (itemPosition.Right > viewRightEndAlphaLine) {
        _canvasGroup.alpha = 1 - Mathf.Clamp01((itemPosition.Right - viewRightEndAlphaLine) / _width);
      } else {
        _canvasGroup.alpha = 1f;
      }
    }

    public struct Position {
      public float Left;
      public float Right;
    }
  }
}
