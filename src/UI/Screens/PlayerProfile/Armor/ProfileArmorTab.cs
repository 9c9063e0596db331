/*
 * The armor tab of the player profile. On enable it lists the player's armors ordered by
 * Item.Order, shows the equipped armor, and listens for select and equip events on the main
 * command stream. Selecting any armor other than the equipped one sets the animator's "isSelected"
 * so the comparison view appears, and choosing to equip sends an item-set command. The
 * subscriptions last only while the tab is enabled.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Armor
{
	public class ProfileArmorTab : MonoBehaviour
    {
        [SerializeField]
        EquipedArmorView _equipedArmorView;

        [SerializeField]
        SelectedArmorView _selectedArmorView;

        [SerializeField]
        PlayerProfileList _profileList;

        [SerializeField]
        Animator _animator;

        [SerializeField]
        GameObject _selectedArmorAbilitiesView;
        
        IItemInfo _equipedArmor;

        Yarx.CompositeDisposable _subscriptions;
        ServerSide.UserInfo _userInfo;

        void OnEnable()
        {
            _animator.SetBool("isSelected", false);

            _selectedArmorAbilitiesView.SetActive(false);
            _userInfo = UserInfo.GetUserInfo();
            _subscriptions = new Yarx.CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<IItemInfo>("ProfileScreenItem.SelectItem", OnSelectItem),
                CommandsStreams.Main.Subscribe<IItemInfo>("ProfileScreenItem.EquipItem", OnEquipedItem)
            };

            // The equipped armor is looked up by the id in ArmorId, and Find returns null when no
            // owned armor has that id.
            _equipedArmor = GetArmorById(_userInfo.ArmorId.CurrentValue);

            var selectedItem = _equipedArmor;
            var armors = _userInfo.Armors.Select(armor => (IItemInfo)armor).OrderBy(armor => armor.Item.Order).ToList();

            _profileList.gameObject.SetActive(true);
            _profileList.Initialize(new ProfileListItemAdapter(armors), selectedItem, SendEquipCommand);
            _profileList.JumpToItemCenter(0);

            // The equipped armor is set before the selection so that the selected view compares
            // against the current armor.
            OnEquipedItem(_equipedArmor);
            OnSelectItem(selectedItem);
        }

        ArmorInfo GetArmorById(int armorId)
        {
            return _userInfo.Armors.Find(armor => armor.Id == armorId);
        }

        void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            _animator.SetBool("isSelected", false);
        }

        void OnSelectItem(IItemInfo item)
        {
            _selectedArmorView.Initialize(item, _equipedArmor);
            _animator.SetBool("isSelected", !item.IsEquiped(_userInfo));
        }

        void OnEquipedItem(IItemInfo item)
        {
            // Stored so that later selections compare against the newly equipped armor.
            _equipedArmor = item;
            _equipedArmorView.Initialize(item);
            _animator.SetBool("isSelected", false);
        }

        /// <summary>
        /// Success does nothing here and errors are logged, so the equipped view changes only when
        /// an "EquipItem" event arrives.
        /// </summary>
        void SendEquipCommand(IItemInfo item)
        {
            var command = new ItemSetCommand(item.Id)
            {
                OnSuccess = data =>
                {

                },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase)command);
        }
    }
}
