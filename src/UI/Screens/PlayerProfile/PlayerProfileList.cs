/*
 * Virtual list of profile items that keeps track of the selected item. It listens on the shared
 * stream for select and equip events. After each one it broadcasts "ProfileScreenItem.UpdateState"
 * with the current selection so the items redraw. Equipping goes through the callback given to
 * Initialize.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using BaseScene;
using UI.Screens.Common;
using UIExtension.Controllers;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.PlayerProfile
{
    public class PlayerProfileList : VirtualList
    {
        protected CompositeDisposable _subscriptions;
        private IItemInfo _selectedItem;
        private Action<IItemInfo> _equipCommand;

        public void Initialize(IAdapter adapter, IItemInfo selectedItem, Action<IItemInfo> sendEquipCommand)
        {
            _equipCommand = sendEquipCommand;
            _selectedItem = selectedItem;
            // The base list is set up before the adapter is attached.
            Initialize();

            SetAdapter(adapter);
            // Broadcasts the first selection so items show it from the start.
            SelectItem(selectedItem);
        }

        private void SelectItem(IItemInfo selectedItem)
        {
            _selectedItem = selectedItem;
            CommandsStreams.Main.OnNext("ProfileScreenItem.UpdateState", selectedItem);
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<IItemInfo>("ProfileScreenItem.SelectItem", OnItemSelected),
                CommandsStreams.Main.Subscribe<IItemInfo>("ProfileScreenItem.EquipItem", OnItemEquiped)
            };
        }

        private void OnItemSelected(IItemInfo selected)
        {
            SelectItem(selected);
        }

        void OnItemEquiped(IItemInfo equiped)
        {
            // The equip callback runs only for items not already equipped. The state broadcast
            // happens either way.
            if (!equiped.IsEquiped(UserInfo.GetUserInfo()))
                _equipCommand.SafeInvoke(equiped);
            CommandsStreams.Main.OnNext("ProfileScreenItem.UpdateState", _selectedItem);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Event subscriptions made in OnEnable end here.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            // Data that is not an IItemInfo reaches the item view as null.
            go.GetComponent<ProfileScreenListItem>().UpdateView(data as IItemInfo, _selectedItem);
        }

        protected override void RepaintItem(GameObject item, float value)
        {
            // The list's value is used directly as the item's opacity.
            item.GetComponent<CanvasGroup>().alpha = value;
        }
    }
}
