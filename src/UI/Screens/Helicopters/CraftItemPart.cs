/*
 * One ingredient slot in a craft view. Initialize shows the item's sprite and its class icon,
 * SetState passes a State to the animator's "ItemState" integer, and ShowBlink fires the "Animate"
 * trigger. The information popup receives the item together with the count the user owns.
 */
using JetBrains.Annotations;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Helicopters
{
    public class CraftItemPart : MonoBehaviour
    {
        /// <summary>
        /// These values are sent as integers to the "ItemState" parameter, so the numbers must
        /// match the animator's transitions.
        /// </summary>
        public enum State
        {
            Active = 0,
            CanCraft = 1,
            Inactive = 2
        }

        [SerializeField]
        private Image _image;
        [SerializeField]
        private Image _grade;
        [SerializeField]
        private Animator _animator;

        private ServerData.Item _item;

        // Public Methods
        public void Initialize(ServerData.Item item)
        {
            _item = item;
            _image.sprite = _item.LoadSprite();
            _grade.sprite = _item.Class().LoadIconSprite();
        }

        public void SetState(State state)
        {
            _animator.SetInteger("ItemState", (int) state);
        }

        // Callbacks From Editor
        [UsedImplicitly]
        public void OpenInformationPopup()
        {
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            var itemInfo = userInfo.Items.Find(item => item.Item == _item);
            // An item the user does not own opens the popup with a count of 0.
            var count = itemInfo != null ? itemInfo.Count.CurrentValue : 0;

            UIManager.OpenInformationPopup(_item, count);
        }

        public void ShowBlink()
        {
            _animator.SetTrigger("Animate");
        }
    }
}
