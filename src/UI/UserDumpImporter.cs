/*
 * Lists, imports and exports saved user dumps on a development server, by user id and file name.
 * Each call fills a URL template, starts a single-shot HttpRequestInThread and logs errors as
 * warnings. Only the list call hands data back. Its response is moved to the main thread, parsed
 * as JSON and passed as a list of names to the callback stored by the latest GetAllDumps. Import
 * and export only log the response.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using MiniJSON;
using UI.Screens.Common;
using UnityEngine;

namespace UI
{
  public class UserDumpImporter : IUserDumpImporter
  {
    /// <summary>
    /// Uses the GAME_DEV_URL environment variable when set, otherwise the built-in default; read
    /// once when the type is initialized.
    /// </summary>
    private static readonly string DevServerUrl = Environment.GetEnvironmentVariable("GAME_DEV_URL") ?? "http://devserver.example/";

    /// <summary>
    /// {0} is the user id; in the import and export templates {1} is the dump file name.
    /// </summary>
    public static readonly string GET_ALL_DUMPS_URL =
        DevServerUrl + "proj/pub/client_api.php?format=js&action=User:import_list&data[uid]={0}";

    public static readonly string EXPORT_URL =
        DevServerUrl + "proj/pub/client_api.php?format=js&action=User:export&data[uid]={0}&data[file_name]={1}";

    public static readonly string IMPORT_URL =
        DevServerUrl + "proj/pub/client_api.php?format=js&action=User:import&data[uid]={0}&data[file_name]={1}";

    /// <summary>
    /// One slot only, so a second GetAllDumps before the first response arrives sends both results
    /// to the newer callback.
    /// </summary>
    private Action<List<string>> _onGetAllDumps;

    public void GetAllDumps(int uid, Action<List<string>> onSuccess)
    {
      _onGetAllDumps = onSuccess;

      var httpRequest = new HttpRequestInThread
      {
          Url = Utils.F(GET_ALL_DUMPS_URL, uid),
          OnError = errorMsg => { OnError("GetAllDumps error : " + errorMsg); },
          OnSuccess = response =>
          {
            // Parsing and the callback are queued onto the main thread instead of running on the
            // request's thread.
            Singleton<Network.DoOnMainThread>.Instance.InvokeAsync(() => { OnDumpReceiveResponse(response); });

            return null;
          }
      };

      httpRequest.Start(string.Empty, HttpRequestInThread.ModeE.SingleShot, false);
    }

    private void OnError(string error)
    {
      Debug.LogWarning(error);
    }

    private string OnDumpReceiveResponse(string response)
    {
      Debug.Log(string.Format("GetAllDumps response = <b>{0}</b>", response));
      var json = Json.Deserialize(response) as Dictionary<string, object>;
      // When "rs" is missing or false the callback is never called and the response is only
      // logged.
      var rs = JsonUtils.JsonGetBool("rs", json, false);

      if (!rs)
      {
        return response;
      }

      var dumps = json["list"] as List<object>;
      var dumpsList = new List<string>();

      foreach (var dump in dumps)
      {
        // Entries that are not strings become null in the list.
        dumpsList.Add(dump as string);
      }

      _onGetAllDumps.SafeInvoke(dumpsList);

      return response;
    }

    public void Import(string dumpName, int uid)
    {
      var httpRequest = new HttpRequestInThread
      {
          Url = Utils.F(IMPORT_URL, uid, dumpName),
          OnError = errorMsg => { OnError("Import error : " + errorMsg); },
          OnSuccess = response =>
          {
            Debug.Log(string.Format("Import response = <b>{0}</b>", response));

            return response;
          }
      };

      httpRequest.Start(string.Empty, HttpRequestInThread.ModeE.SingleShot, false);
    }

    public void Export(string dumpName, int uid)
    {
      var httpRequest = new HttpRequestInThread
      {
          Url = Utils.F(EXPORT_URL, uid, dumpName),
          OnError = errorMsg => { OnError("Export error : " + errorMsg); },
          OnSuccess = response =>
          {
            Debug.Log(string.Format("Export response = <b>{0}</b>", response));

            return response;
          }
      };

      httpRequest.Start(string.Empty, HttpRequestInThread.ModeE.SingleShot, false);
    }
  }
}
