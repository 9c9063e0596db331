/*
 * Debug console panel that lists server presets for the current user and imports a chosen one.
 * Init fetches the list over HTTP; OnPresetsLoaded sorts it and fills the container with
 * ConsolePresetButton rows wired to OnLoadClick. Loading a preset hides the console and shows the
 * reconnect splash. It then sends the import request, disconnects, reconnects, waits for the
 * Connected state and triggers a game restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using MiniJSON;
using Network;
using RSG;
using ServerSide;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI
{
	public class ConsolePresetController : MonoBehaviour
	{
		[SerializeField] private ContainerManager _container;
		private int _uid;
		
		public void Init()
		{
			// The user id is kept so that OnLoadClick imports into the same account the list was
			// fetched for.
			_uid = UserInfo.GetUserInfo().UserId.CurrentValue;
			var url = "http://" + AuthServer.DomainName + Utils.F(
				"/proj/pub/client_api.php?format=js&action=User:presets&data[uid]={0}", _uid);

			// The request coroutine runs on the DoOnMainThread singleton rather than on this
			// component.
			Singleton<DoOnMainThread>.Instance.StartCoroutine(MakeAsyncRequest(url, OnPresetsLoaded));
		}

		/// <summary>
		/// onSuccess runs only when the request reports no error. On a failure the error is logged
		/// and onError runs, when given; without it nothing is called.
		/// </summary>
		protected IEnumerator MakeAsyncRequest(string url, Action<string> onSuccess, Action onError = null)
		{
			var www = new WWW(url);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				onSuccess.Invoke(www.text);
			}
			else if (onError != null)
			{
				Debug.LogError(www.error);
				onError.Invoke();
			}
		}

		private void OnPresetsLoaded(string wwwText)
		{
			var serverData = Json.Deserialize(wwwText) as Dictionary<string, object>;
			if (serverData == null)
			{
				// Text that does not parse to a JSON object leaves the current list untouched.
				return;
			}

			var presets = (List<object>) serverData["presets"];
			var presetsList = new List<PresetData>();
			foreach (var item in presets)
			{
				var presetJson = item as Dictionary<string, object>;
				presetsList.Add(
					new PresetData
					{
						Id = JsonUtils.JsonGetString("id", presetJson).ToInt(),
						Title = JsonUtils.JsonGetString("title", presetJson),
						Order = JsonUtils.JsonGetString("ord", presetJson).ToFloat()
					});    
			}
			// Sorted by ascending ord; OrderBy is stable, so presets with equal ord keep the
			// server's order.
			presetsList = presetsList.OrderBy(item => item.Order).ToList();
			
			// Existing buttons are cleared first so that a reload does not append a second copy of
			// the list.
			_container.Clear();
			_container.FillWithItems(presetsList, (data, go) =>
			{
				var controller = go.GetComponent<ConsolePresetButton>();
				controller.Init(data, OnLoadClick);
			});
		}

		private void OnLoadClick(int presetId)
		{
			Debug.Log(Utils.F("<color=lime><b>Load preset #{0}</b></color>", presetId));

			var url = "http://" + AuthServer.DomainName
			                    + "/proj/pub/client_api.php?" +
			                    Utils.F("format=js&action=User:import&data[uid]={0}&data[preset_id]={1}", _uid,
				                    presetId);
			
			// The server object is captured before the splash and the console event, and the
			// disconnect, reconnect and state-wait steps all use this same instance.
			var authServer = AuthServer.Get();
      
			AuthServer.SplashScreenForReconnect();
			
			CommandsStreams.Debug.OnNext("ConsoleManager.EventHideConsole");
			
			// The promise resolves once the import request finishes, with or without an error.
			// Disconnect, reconnect and restart run in that order and each waits for the previous
			// step.
			var promise = new Promise();
			Singleton<DoOnMainThread>.Instance.StartCoroutine(MakeAsyncRequest(url, _ => promise.Resolve(), promise.Resolve));
			
			promise
				.Then(() => authServer.Disconnect())
				.Then(() => authServer.Reconnect())
				.Then(() => AuthServer.WaitForState(authServer.State, AuthServer.StateE.Connected))
				.Then( () =>
				{
					AuthServerBehaviour.GetConnectionScreensController().OnBaseSceneLoaded();
				})
				.Then(() => CommandsStreams.Main.OnNext("RestartGameController.eventRestart"));
		}
	}

	public class PresetData
	{
		public int Id;
		public string Title;
		public float Order;
	}
}
