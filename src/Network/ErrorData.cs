/*
 * Carries a single error code string. The ERROR_ constants give known code values for a game not
 * found, a wrong auth key and a timeout. EventName returns the generic EVENT_ERROR name rather
 * than a Connector one.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class ErrorData : BaseData
	{
		public const string EVENT_ERROR = "event.Error";
		public const string ERROR_GAME_NOT_FOUND = "errorGameNotFound";
		public const string ERROR_WRONG_AUTH_KEY = "errorWrongAuthKey";
		public const string ERROR_TIMEOUT = "errorTimeout";
		public const short MsgType = 1080;

		public string Code { get; private set; }

		public static ErrorData Create(string code)
		{
			ErrorData data = DataFactory.Create<ErrorData>();
			data.Code = code;
			return data;
		}

		public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
		{
			Code = reader.ReadString();
		}

		public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
		{
			writer.Write(Code);
		}

		public override string EventName
		{
			get
			{
				return EVENT_ERROR;
			}
		}
	}
}
