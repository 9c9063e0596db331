/*
 * Horizontal snapping list for mission rewards, one item per cell of width CellSize.x. Awake fixes
 * movement to unrestricted with horizontal snapping only. CalculateOffset supplies its own end
 * limits and snap target, and SelectedItemIndex derives the current item from the content's x
 * position.
 */
using UI.Screens.MissionRewards;
using UnityEngine;

namespace UIExtension.Controllers
{
  public class RewardsScroll : ScrollRectSnap
  {
    public int SelectedItemIndex
    {
      get
      {
        // Positive x is clamped to 0, and the index is |trunc(x / width - 0.5)|, the nearest cell.
        // With width 100, x = -160 gives trunc(-2.1) = -2, index 2; x = -140 gives index 1; x = 30
        // gives 0.
        var position = Mathf.Clamp(content.anchoredPosition.x, float.MinValue, 0);
        return Mathf.Abs((int)((position / CellSize.x) - 0.5f));
      }
    }

    protected override void Awake()
    {
      base.Awake();
      movementType = MovementType.Unrestricted;
      SnapHorizontal = true;
      SnapVertical = false;
      CanDragSmallContent = true;
      OneDirection = false;
    }

    protected override bool IsSnapEnabled()
    {
      return true;
    }

    public void InitializeNewScrollItem(GameObject item)
    {
      var scrollItem = item.GetComponent<FadeOutHorizontalScrollItem>();
      scrollItem.Initialize(viewRect);
    }

    protected override void UpdateContentBounds()
    {
      _viewBounds = new Bounds(viewRect.rect.center, viewRect.rect.size);
      _contentBounds = GetBounds();
    }

    public void ScrollToItem(int index)
    {
      // Item i sits at x = -CellSize.x * i, the inverse of SelectedItemIndex.
      CalculateSnapPosition(new Vector2(-CellSize.x * index, 0));
    }

    protected override Vector2 CalculateOffset(Vector2 delta)
    {
      var excess = Vector2.zero;
      var contentMin = (Vector2)_contentBounds.min;
      var contentMax = (Vector2)_contentBounds.max;
      var position = content.anchoredPosition;
      // Left edge of the last cell; once it passes the view's left edge, the content has moved
      // beyond the final item.
      var rightBorderContentBound = contentMax.x - CellSize.x;

      if (rightBorderContentBound < _viewBounds.min.x)
      {
        // Push back until the last cell's left edge meets the view's left edge.
        excess.x = _viewBounds.min.x - rightBorderContentBound;
        _snapPosition.x = Mathf.Max(0, rightBorderContentBound);
      }
      else if (contentMin.x > _viewBounds.min.x && _snapPosition.x > 0)
      {
        // Content start has moved right of the view's left edge while snapped past the start, so
        // pull it back and snap to 0.
        excess.x = _viewBounds.min.x - contentMin.x;
        _snapPosition.x = 0;
      }
      else
      {
        // Within the limits, the offset is the distance to the nearest snap position.
        CalculateSnapPosition(position);
        excess.x = _snapPosition.x - position.x;
      }

      return excess;
    }
  }
}
