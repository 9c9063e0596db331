/*
 * Endless vertical hour picker built on VerticalRoundVirtualList with a TimeAdapter. After each
 * layout pass it highlights the row closest to a center marker and exposes that row as CenterItem.
 * ChooseTimeNotification reads CenterItem as the chosen hour.
 */
namespace UI.LocalNotifications
{
    using UnityEngine;
    using UnityEngine.UI;

    using UIExtension.Controllers;

    using Yarx;

    public class TimeScroll : VerticalRoundVirtualList<TimeItem>
    {
        [SerializeField]
        private GameObject _centerObject;

        [SerializeField]
        private Color _centerItemColor;

        [SerializeField]
        private Color _defaultColor;

        [SerializeField]
        private int _defaultFontSize = 58;

        [SerializeField]
        private int _centerItemFontSize = 60;

        public TimeItem CenterItem { get; private set; }

        protected void Start()
        {
            this.Initialize(new TimeAdapter());
        }

        public void SetHour(int hour)
        {
            // Jumps so the hour lands near the middle. With 7 used items the offset is (7 - 2) / 2
            // = 2, so hour 9 jumps to 7. Small hours give negative targets, which
            // TimeAdapter.GetItem wraps.
            int halfVisibleItemsCount = (this._items.UsedItems.Count - 2) / 2;
            this.JumpToItem(hour - halfVisibleItemsCount);
        }

        protected override void UpdateItemsPositions()
        {
            base.UpdateItemsPositions();

            float bestDistance = float.MaxValue;
            TimeItem centerItem = null;
            for (int i = 0; i < this._items.UsedItems.Count; i++)
            {
                TimeItem item = this._items.UsedItems[i];

                float itemY = item.transform.position.y;

                float distance = Mathf.Abs(itemY - this._centerObject.transform.position.y);
                // The strict comparison keeps the first of two equally close rows.
                if (distance < bestDistance)
                {
                    centerItem = item;
                    bestDistance = distance;
                }

                // Every row is reset to the default style, so only the current center stays
                // highlighted.
                item.Text.color = this._defaultColor;
                item.Text.fontSize = this._defaultFontSize;
            }

            if (centerItem != null)
            {
                this.CenterItem = centerItem;

                centerItem.Text.color = this._centerItemColor;
                centerItem.Text.fontSize = this._centerItemFontSize;
            }
        }
    }   
}
