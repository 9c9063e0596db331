/*
 * Handles clicks on local notifications by opening the base scene linked to the notification's
 * type. At construction it maps each stored notification type to a scene based on its configured
 * base part. On a click, the type is decoded from the upper half of the notification id, and the
 * matching scene is sent as a load command.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using MRGS;
using ServerData;
using static UI.BottomConroller;
using UnityEngine;

namespace LocalNotifications
{
    public class OpenBaseOnClickNotification : MRGSNotificationManager.IMRGSNotificationDelegate
    {
        /// <summary>
        /// The map is keyed by notification type as an int, the same value stored in the upper 16
        /// bits of each notification id.
        /// </summary>
        private readonly Dictionary<int, BaseSceneType> _openScene = new Dictionary<int, BaseSceneType>();

        public OpenBaseOnClickNotification()
        {
            Debug.Log("Start OpenBaseOnClickNotification");
            Storage storage = Storage.GetStorage();

            foreach (PushNotifications notification in storage.PushNotifications.Values)
            {
                // A later entry with the same type overwrites an earlier one.
                _openScene[(int)notification.Type] = GetSceneType(notification.BasePart);
            }
        }

        private BaseSceneType GetSceneType(PushNotifications.BasePartE basePart)
        {
            switch (basePart)
            {
                case PushNotifications.BasePartE.Workshop:
                    return BaseSceneType.Production;
                case PushNotifications.BasePartE.Lab:
                    return BaseSceneType.Lab;
                case PushNotifications.BasePartE.HQ:
                    return BaseSceneType.Hq;
                case PushNotifications.BasePartE.Hangar:
                    return BaseSceneType.Hangar;
                case PushNotifications.BasePartE.Center:
                // A base part of None falls back to the center scene, just as Center does.
                case PushNotifications.BasePartE.None:
                    return BaseSceneType.Center;
                default:
                    // Any other base part value throws, and the exception escapes the constructor.
                    throw new ArgumentOutOfRangeException("basePart", basePart, null);
            }
        }

        public void onReceiveNotification(MRGSNotificationManager.MRGSLocalNotification notification)
        {
            Debug.Log("onReceiveNotification");
        }

        public void onClickNotification(MRGSNotificationManager.MRGSLocalNotification notification)
        {
            int fullId = notification.Id;
            int nessageId = NotificationProviders.NotificationUtils.GetMessageId(fullId);
            int type = NotificationProviders.NotificationUtils.GetType(fullId);
            Debug.LogFormat("onClickNotification : {0}, {1}, {2}, {3}", notification.Title, nessageId, type,
                            Utils.CreateFromUnixTime(notification.UnixTime));
            // Types missing from the map open the center scene, which is passed as the fallback.
            BaseSceneType scene = _openScene.GetValueAlways(type, BaseSceneType.Center);
            CommandsStreams.Main.OnNext("BottomConroller.LoadScene", scene);
        }
    }
}
