/*
 * Schedules local notifications for citadel attacks. The shared event helper gets the schedules
 * and title from the citadel attack settings in storage.
 */
using MRGS;
using ServerData;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace LocalNotifications.NotificationProviders
{
	public class CitadelAttackNotificationProvider:EventNotificationProvider
	{
		/// <summary>
		/// The type passed to the base marks these notifications as citadel attacks.
		/// </summary>
		public CitadelAttackNotificationProvider():base(ServerData.PushNotifications.TypeE.citadelAttacked)
		{
		}


		protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
		{
			var schedule = Storage.CitadelAttacksSettings.EventId.Schedules;
			var title = Storage.CitadelAttacksSettings.ObjectId.Title;
			
			CreateEventNotifications(notifications, schedule, title);
		}
	}
    
}
