/*
 * Fills the resource info popup from a MoneyType in the context. Awake stores the image's original
 * position, scale and rotation. InitWithContext then places the big icon relative to those stored
 * values using the type's ViewParams, so a change made for one resource never carries over to the
 * next. It also shows the description and the count from the context. Where the user's warehouse
 * holds this resource it shows the capacity limit; otherwise it switches to the layout without a
 * cap.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using static ServerData.Building.Warehouse;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.ResourceInfoPopup)]
    public partial class ResourceInfoView : BaseInfoPopupView
    {
        [UnityEngine.SerializeField] private Text _description;

        [UnityEngine.SerializeField] private List<Text> _count;

        [UnityEngine.SerializeField] private Text _limit;

        [UnityEngine.SerializeField] private GameObject _enableWithCap;

        [UnityEngine.SerializeField] private GameObject _enableWithoutCap;

        private MoneyType _moneyType;
        private Animator _animator;
        private Vector2 _defaultPosition;
        private Quaternion _defaultRotation;

        private void Awake()
        {
            // This runs before any InitWithContext, so the stored defaults are the layout's own
            // values and not ones already changed for some resource.
            var rectTransform = _image.GetComponent<RectTransform>();
            _defaultPosition = rectTransform.anchoredPosition;
            _defaultScale = rectTransform.localScale;
            _defaultRotation = rectTransform.localRotation;
        }

        public override void InitWithContext(object context)
        {
            _moneyType = context.GetFromContext<MoneyType>();
            _title.text = _moneyType.Title;

            _image.sprite = _moneyType.LoadBigIconSprite();
            var rectTransform = _image.GetComponent<RectTransform>();
            // The offset is added to the stored default and not to the current position, so it
            // doesn't build up. For example, a default of (10, 0) with PosX 5 and PosY -3 gives
            // (15, -3) every time.
            rectTransform.anchoredPosition = _defaultPosition + new Vector2(_moneyType.ViewParams.PosX, _moneyType.ViewParams.PosY);
            // Only a positive Scale is applied, uniformly on all three axes. A Scale of 0 or below
            // falls back to the stored default scale.
            if (_moneyType.ViewParams.Scale > 0)
            {
                rectTransform.localScale = new Vector3(
                    _moneyType.ViewParams.Scale, 
                    _moneyType.ViewParams.Scale, 
                    _moneyType.ViewParams.Scale);
            }
            else
            {
                rectTransform.localScale = _defaultScale;
            }

            // A RotationZ near zero restores the stored rotation. Any other value keeps the
            // current Euler angles and passes them through ChangeZ with RotationZ.
            if (!Mathf.Approximately(_moneyType.ViewParams.RotationZ, 0))
            {
                var rotation = Quaternion.identity;
                rotation.eulerAngles = rectTransform.localRotation.eulerAngles.ChangeZ(_moneyType.ViewParams.RotationZ);
                rectTransform.localRotation = rotation;
            }
            else
            {
                rectTransform.localRotation = _defaultRotation;
            }


            _description.text = _moneyType.Description;
            
            int count = 0;
            context.GetFromContext(ref count);
            // Every label in the list shows the same count.
            _count.ForEach(label => label.text = count.ToString());

            // The warehouse entry is looked up by the money type's code as a string. A non-null
            // entry has a Capacity, shown as for example "/500".
            StorageResource warehouseResource = UserInfo.GetUserInfo().GetWarehouseResource(_moneyType.Code.ToString());
            if (warehouseResource != null)
            {
                _limit.text = "/" + warehouseResource.Capacity;
            }


            // Only one of the two objects is active: the cap layout when a warehouse entry exists,
            // and the other one when it doesn't. When there is no entry, _limit keeps whatever
            // text it had.
            _enableWithCap.SetActive(warehouseResource != null);
            _enableWithoutCap.SetActive(warehouseResource == null);
        }
    }
}
