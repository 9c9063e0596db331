/*
 * Supplies a one-element context array holding the PvP unlock level from the storage settings.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class BaseDefenceNotificationContext : NotificationContextGetter
    {
        public override object[] GetContext()
        {
            Storage storage = Storage.GetStorage();
            return new object[] {storage.PvpSettings.PvpUnlockLevel};
        }
    }
}
