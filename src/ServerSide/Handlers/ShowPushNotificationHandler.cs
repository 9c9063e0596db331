/*
 * Sets the on/off state of one push notification type in the user's notification settings. The
 * NotificationType string is parsed into TypeE. An existing UnityBehavior receives the new state
 * through OnNext, and a missing type gets a new behaviour holding it. True is returned after a
 * successful type check.
 */
using System;
using System.Collections.Generic;
using LocalNotifications.UserData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;
using static ServerData.PushNotifications;

namespace ServerSide.Handlers
{
    public class ShowPushNotificationHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            if (!(command is ShowPushNotificationCommand showPushNotificationCommand))
            {
                Debug.LogError("Wrong command type");
                return false;
            }
            
            // Enum.Parse is case-sensitive and throws when the name is not a TypeE member.
            TypeE type = (TypeE) Enum.Parse(typeof(TypeE), showPushNotificationCommand.NotificationType);
            UserInfo userInfo = UserInfo.GetUserInfo();
            UserNotificationSettings userNotificationSettings = userInfo.UserNotificationSettings;
            Dictionary<TypeE, UnityBehavior<bool>> notificationStates = userNotificationSettings.NotificationsStates;
            // Updating the stored behaviour in place keeps its current subscribers; a new one is
            // created only when the type is absent.
            if (notificationStates.ContainsKey(type))
            {
                UnityBehavior<bool> stateBehaviour = notificationStates[type];
                stateBehaviour.OnNext(showPushNotificationCommand.State);
            }
            else
            {
                notificationStates.Add(type, new UnityBehavior<bool>(showPushNotificationCommand.State));
            }

            return true;
        }
    }
}
