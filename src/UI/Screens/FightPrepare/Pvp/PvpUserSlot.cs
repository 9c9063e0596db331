/*
 * Draws one player slot in the PvP search view. InitWaiting clears the animator flags for the
 * empty, waiting look. Init marks the slot as found, flags whether it is the local user, and fills
 * in the name, the avatar sprite and the country flag.
 */
using ServerData;
using ServerSide;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Pvp
{
    [RequireComponent(typeof(Animator))]
    public class PvpUserSlot : MonoBehaviour
    {
        [SerializeField] Text _name;
        [SerializeField] Image _image;
        [SerializeField] Image _flag;

        Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void InitWaiting()
        {
            _animator.SetBool("isFound", false);
            _animator.SetBool("isSelf", false);
            _animator.SetBool("ShowPlayerForm", false);
        }

        public void Init(ServerSide.UserInfoComponents.PvpInfo.PvpUser pvpUser, bool skipAnimation)
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();

            _animator.SetBool("isFound", true);
            // When skipAnimation is true, the player form is shown directly.
            _animator.SetBool("ShowPlayerForm", skipAnimation);
            // The server's string id is compared with the local user id converted to a string.
            _animator.SetBool("isSelf", pvpUser.UserId == userInfo.UserId.CurrentValue.ToString());

            _name.text = pvpUser.Name;

            var avatar = Assets.Scripts.Common.Utils.GetValueAlways(storage.Avatars, pvpUser.Avatar);

            // A missing avatar clears the sprite.
            _image.sprite = avatar != null ? avatar.LoadSprite() : null;

            // Every player's flag is drawn with Network.Groups.Blue.
            _flag.sprite = FlagUtils.GetFlagSprite(pvpUser.Country, Network.Groups.Blue);
        }
    }
}
