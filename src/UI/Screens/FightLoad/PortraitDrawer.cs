/*
 * Shows a unit's portrait, or its full picture when no portrait is set, placed by the unit's own
 * offsets. The width it reports is its LayoutElement's preferred width.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightLoad
{
    [RequireComponent(typeof(LayoutElement))]
    public class PortraitDrawer : MonoBehaviour
    {
        [SerializeField] Image _image;

        public void Initialize(Units unit)
        {
            _image.sprite = Tools.AtlasManager.Load(unit.Portrait.IsNonEmpty() ? unit.Portrait : unit.Picture);

            RectTransform rectTransform = _image.GetComponent<RectTransform>();
            Vector2 anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.x = unit.PsiCapsulePicturePosX;
            rectTransform.anchoredPosition = anchoredPosition;
            Vector2 offsetMax = rectTransform.offsetMax;
            // Negated so that a larger PsiCapsulePictureTop moves the image's top edge further
            // down; a value of 20 puts it 20 units below the anchor.
            offsetMax.y = -unit.PsiCapsulePictureTop;
            rectTransform.offsetMax = offsetMax;
        }

        public float Width()
        {
            return gameObject.GetComponent<LayoutElement>().preferredWidth;
        }
    }
}
