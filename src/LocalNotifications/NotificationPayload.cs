/*
 * Builds a notification payload from JSON text, keeping only the notification type.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using MRGS.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerData;
using UnityEngine;

namespace LocalNotifications
{
	public class NotificationPayload
	{
		/// <summary>
		/// Null or empty text gives null. Malformed JSON, a missing "type" key or a non-object root
		/// is logged and also gives null.
		/// </summary>
		public static NotificationPayload Parse(string payloadJson)
		{
			if (string.IsNullOrEmpty(payloadJson)) return null;
			try
			{
				var payload = Json.Deserialize(payloadJson) as Dictionary<string, object>;
				var result = new NotificationPayload
				{
					_type = parseType(payload["type"] as string),
				};
				return result;
			}
			catch (Exception e)
			{

				Debug.LogErrorFormat("Error parse notification payload json: {0}", payloadJson);
				Debug.LogException(e);
				return null;
			}
		}

		private static PushNotifications.TypeE parseType(string type)
		{
			// Only "baseAttacked" is recognised; every other string, including null, maps to None.
			switch (type)
			{
				case "baseAttacked":
					return PushNotifications.TypeE.baseAttacked;
				
			}

			return PushNotifications.TypeE.None;
		}

		public ServerData.PushNotifications.TypeE GetType()
		{
			return _type;
		}


		private ServerData.PushNotifications.TypeE _type;

		public override string ToString()
		{
			return Assets.Scripts.Common.Utils.F("[NotificationPayload type:{0} ]", _type);
		}
	}

}
