/*
 * Fills one user row from a dictionary of fields: avatar id, country, name, league, premium flag
 * and uid. The uid is handed to the profile button, so pressing the row's button opens that
 * player's profile.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.FightLoadingPvp;
using UI.Screens.LeagueScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Tasks
{
  public class TaskInfoUserRow : MonoBehaviour
  {
    [SerializeField]
    private Image _avatar;

    [SerializeField]
    private Image _flag;
    
    [SerializeField]
    private Text _name;
    
    [SerializeField]
    private GameObject _premiumIndicator;

    [SerializeField]
    private LeagueIcon _leagueIcon;
    
    [SerializeField]
    private ShowAnotherPlayerProfileButton _button;
    
    private Storage _storage;
    
    public void Init(Dictionary<string, object> data)
    {
      // Storage is looked up once per row and reused on later Init calls.
      _storage = _storage ?? (_storage = Storage.GetStorage());
      // The avatar field is read as a string, converted to an int and looked up in the storage
      // avatars, with null as the fallback value.
      var avatar = Utils.GetValueAlways(_storage.Avatars, JsonUtils.JsonGetString("avatar", data).ToInt(), null);
      _avatar.sprite = avatar.LoadSprite();
      _flag.sprite = FlagUtils.GetFlagSprite(JsonUtils.JsonGetString("country", data), Groups.Blue);
      _name.text = JsonUtils.JsonGetString("name", data);
      // A missing league falls back to 1, and a missing premium flag falls back to false.
      var league = JsonUtils.JsonGetIntAlways("league", data, 1);
      var leagueData = _storage.FindLeague(league);
      _leagueIcon.SetLeague(leagueData);
      var hasPremium = JsonUtils.JsonGetBoolAlways("premium", data, false);
      _premiumIndicator.SetActive(hasPremium);

      var uid = JsonUtils.JsonGetInt("uid", data);
      _button.Initialize(uid);
    }
  }
}
