/*
 * Configures a tutorial popup: it sets the localised phrase and places and rotates the pointer
 * corner for one of four sides. For Top and Bottom, the position value picks a horizontal offset
 * of plus or minus MaxOffset. The method returns the corner's final anchored position. The
 * corner's rotation is reset to the value captured in Awake before every new Rotate, because
 * Rotate adds to the current rotation.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Dialog
{
    public class TutorialPopupView : MonoBehaviour
    {
        [SerializeField] private RectTransform _corner;
        [SerializeField] private Text _text;

        /// <summary>
        /// Horizontal corner offset for Top and Bottom: +250 when the position is Right, and -250
        /// for any other position.
        /// </summary>
        public readonly float MaxOffset = 250f;

        private Quaternion _initialRotation;
        private Storage _storage;

        private void Awake()
        {
            _initialRotation = _corner.rotation;
        }

        /// <summary>
        /// Fetches the Storage on first use and reuses the cached instance afterwards.
        /// </summary>
        private Storage GetStrorage()
        {
            return _storage ?? (_storage = ServerData.Storage.GetStorage());
        }

        public Vector2 InitWithSide(TutorialHighlightButtonWrapper.SideE side, TutorialHighlightButtonWrapper.PositionE position, string phrase)
        {
            // Without this reset, repeated calls would stack rotations, for example Right twice
            // would turn the corner 180 degrees.
            _corner.rotation = _initialRotation;

            _text.text = GeneratorUtils.GetPhrase(GetStrorage(), phrase);

            float horizontalOffset = position == TutorialHighlightButtonWrapper.PositionE.Right ? MaxOffset : -MaxOffset;

            // Left and Right use fixed X/Y values and ignore horizontalOffset. A side that matches
            // no case keeps the previous position with the reset rotation.
            switch (side)
            {
                case TutorialHighlightButtonWrapper.SideE.Top:
                    _corner.SetAnchoredPositionY(172);
                    _corner.SetAnchoredPositionX(horizontalOffset);
                    _corner.Rotate(new Vector3(0, 0, 180));
                    break;

                case TutorialHighlightButtonWrapper.SideE.Right:
                    _corner.SetAnchoredPositionX(382);
                    _corner.SetAnchoredPositionY(80);
                    _corner.Rotate(new Vector3(0, 0, 90));
                    break;

                case TutorialHighlightButtonWrapper.SideE.Bottom:
                    _corner.SetAnchoredPositionY(-32);
                    _corner.SetAnchoredPositionX(horizontalOffset);
                    _corner.Rotate(new Vector3(0, 0, 0));
                    break;

                case TutorialHighlightButtonWrapper.SideE.Left:
                    _corner.SetAnchoredPositionX(-382);
                    _corner.SetAnchoredPositionY(60);
                    _corner.Rotate(new Vector3(0, 0, 270));
                    break;
            }

            return _corner.anchoredPosition;
        }
    }
}
