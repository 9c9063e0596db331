/*
 * A companion list for the fight preparation screen. Selecting an item sends an equip command to
 * the server when it differs from the user's current companion. In every case the screen is then
 * asked to close the selection.
 */
using System;
using Yarx;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.CompanionsProfile;

namespace UI.Screens.FightPrepare.Companions
{
    public class FightPrepareCompanionList : CompanionUpgradeVirtualList
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CompanionInfo>(
                    "CompanionItemInList.selected",
                    OnSelectCompanion)
            };
            // The position is reset to 0 on every enable.
            SetPosition(0f);
        }

        private void OnSelectCompanion(CompanionInfo info)
        {
            var userInfo = ServerSide.AuthServer.Get().UserInfo.CurrentValue;
            // The command is sent only when there is no current companion or its item id differs
            // from the selected one.
            if (userInfo.Companion == null || userInfo.Companion.Id != info.Item.Id)
            {
                var commands = new ItemSetCommand(info.Item.Id)
                {
                    OnSuccess = data => { },
                    OnError = errorMessage =>
                    {}
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", commands);
            }
            // The close event is published whether or not a command was sent.
            CommandsStreams.Main.OnNext("FightPrepareScreen.eventSelectionClose");
        }
    }
}
