/*
 * Uploads a local JSON file as a user's data to a development server. Upload(path) first resolves
 * the user id with a blocking HTTP POST of a login request built from the device id, and reads the
 * cid field of the JSON reply. It then hands an iterator that posts the file contents with that id
 * to EditorCoroutine.start. Both endpoints are built from the GAME_DEV_URL environment variable or
 * a built-in fallback base.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.Networking;

namespace Tools
{
	public class UserJsonUploader
	{
		public class EditorCoroutine
		{
			private readonly IEnumerator routine;
			
			private EditorCoroutine(IEnumerator _routine)
			{
				routine = _routine;
			}

			public static EditorCoroutine start(IEnumerator _routine)
			{
				EditorCoroutine coroutine = new EditorCoroutine(_routine);
				coroutine.start();
				return coroutine;
			}

			private void start()
			{
			}

			public void stop()
			{
			}

			/// <summary>
			/// Advances the wrapped routine one step and calls stop once the routine reports it has
			/// finished.
			/// </summary>
			private void update()
			{
				if (!routine.MoveNext())
				{
					stop();
				}
			}
		}
		
		public static void Upload(string path)
		{
			string uid = GetUid();
			string url = (System.Environment.GetEnvironmentVariable("GAME_DEV_URL") ?? "http://dev-server.example/") + "proj/pub/client_api.php?format=js&action=User:import";
			EditorCoroutine.start(Upload(url, uid, path));
		}
 
		private static string GetUid()
		{
			string deviceId = AuthServer.DeviceId;
 
			string url = (System.Environment.GetEnvironmentVariable("GAME_DEV_URL") ?? "http://dev-server.example/") + "proj/auth.php?format=js";
			string userInfo = GetUserInfo(url, deviceId, 1000);
			// The reply must deserialize to a JSON object; the cast throws for any other shape.
			var infoObject = (Dictionary<string, object>)JsonUtils.Deserialize(userInfo);
			return JsonUtils.JsonTryGet<string>("cid", infoObject);
		}
 
		private static string GetUserInfo(string url, string deviceId, int timeOut)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
			request.ContentType = "application/x-www-form-urlencoded";
			request.Method = "POST";
			request.KeepAlive = false;
			request.Credentials = CredentialCache.DefaultCredentials;
			// Both limits are in milliseconds, so the login call fails if connecting or any read
			// takes longer than 1000 ms.
			request.Timeout = timeOut;
			request.ReadWriteTimeout = timeOut;
 
			Stream stream = request.GetRequestStream();
			string authRequest = GetAuthRequest(deviceId, "login");
			if (authRequest != null)
			{
				byte[] authData = Encoding.UTF8.GetBytes(authRequest);
				stream.Write(authData, 0, authData.Length);
			}
			// The request body must be closed before GetResponse is called, and a null auth
			// request sends an empty body.
			stream.Close();
 
			WebResponse response = request.GetResponse();
			using (Stream responseStream =  response.GetResponseStream())
			using (StreamReader reader = new StreamReader(responseStream))
			{
				return reader.ReadToEnd();
			}
		}
		
		private static string GetAuthRequest(string deviceId, string action)
		{
			// Builds {auth:{mob:{device_id, unique_user_key}}, country, lang, version, platform,
			// action}, with the device id used for both keys.
			var deviceInfo = new Dictionary<string, object>
			{
				{"device_id", deviceId},
				{"unique_user_key", deviceId}
			};

			var mobInfo = new Dictionary<string, object>
			{
				{"mob", deviceInfo}
			};

			var authRequest = new Dictionary<string, object>
			{
				{"auth", mobInfo},
				{"country", "US"},
				{"lang", "en"},
				{"version", "0"},
				{"platform", "osx"},
				{"action", action}
			};
				

			return JsonUtils.Serialize(authRequest);
		}

		private static IEnumerator Upload(string url, string uid, string path)
		{
			// The whole file is read as text and sent unchanged in the data[json_data] form field.
			string data = File.ReadAllText(path);
			
			var dict = new Dictionary<string, string>
			{
				{ "data[uid]", uid },
				{ "data[json_data]", data },
			};

			UnityWebRequest www = UnityWebRequest.Post(url, dict);
			
			yield return www.SendWebRequest();
        
			if(www.isNetworkError || www.isHttpError) 
			{
				Debug.Log(www.error);
			}
			else
			{
				Debug.Log("User "+uid+" json upload complete!");
			}
		}
	}
}
