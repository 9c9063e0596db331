/*
 * Turns a click on the polygon view into opening the unit screen for the nearest Platz slot.
 * OnEnable fetches the polygon camera, numbers the slots and gives the parent canvas that camera.
 * OnClick raycasts from the mouse and picks the slot closest to the hit point.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.FightPrepare;
using UnityEngine;

namespace UI.Polygon.Platz
{
    public class PlatzClickHandler : MonoBehaviour
    {
        private Camera             _polygonCamera;
        private List<PlatzSlot>    _slots;

        private void OnEnable()
        {
            _polygonCamera = Utils.GetFromStream<Camera>("CameraManager.EventGetPolygonCamera", null);
            _slots = PlatzSlot.GetSlots();
            // The slots are numbered in the order they answer, as the base's slots are.
            for (var i = 0; i < _slots.Count; i++)
            {
                _slots[i].Init(i);
            }
            var canvas = GetComponentInParent<Canvas>();
            canvas.worldCamera = _polygonCamera;
        }

        public void OnClick()
        {
            RaycastHit hit;
            var ray = _polygonCamera.ScreenPointToRay(Input.mousePosition);
            // A click that hits no collider does nothing.
            if (!Physics.Raycast(ray, out hit))
                return;
            var targetPoint = new Vector2(hit.point.x, hit.point.z);
            var slot = Utils.FindMin(_slots, s =>
            {
                var slotPoint = new Vector2(s.transform.position.x, s.transform.position.z);
                var delta = targetPoint - slotPoint;
                // Squared distance on the ground plane, with height ignored: a hit at (3, y, 4) is
                // 25 from a slot at (0, y, 0). Skipping the square root still picks the same
                // nearest slot.
                return delta.x * delta.x + delta.y * delta.y;
            });
            // The nearest slot is ignored when the base level is too low for its index.
            var isEnoughLevel = PlatzManager.EnoughtBaseLevel(slot.Index);
            if (!isEnoughLevel)
                return;
            var context = Utils.WrapToContext(new object[]
            {
                slot
            });
            UIManager.OpenScreen(ScreenType.PlatzSlotUnit, context, true);
        }
    }
}
