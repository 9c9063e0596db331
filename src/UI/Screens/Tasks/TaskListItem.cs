/*
 * Shows one task in a list. UpdateView sets the title, description and animator flags. For
 * unfinished tasks it shows the users linked to the task; these are fetched once per task id
 * through a server command and cached on this item. OnGoToGoalClick looks at the task's first
 * target and chooses a screen or base location for its statistic type. It opens that destination
 * through coroutines that wait a frame, publish the back command, and then navigate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using ServerData;
using UI.Screens.BaseMission;
using UI.Screens.Common;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Tasks
{
  public class TaskListItem : MonoBehaviour
  {
    [SerializeField]
    private Text _titleLabel;
    
    [SerializeField]
    private Text _descriptionLabel;

    [SerializeField]
    private ContainerManager _players;
    
    private Animator _animator;

    private Animator Animator
    {
      // The animator is looked up lazily, so UpdateView works even if it runs before any other
      // lifecycle method.
      get { return _animator ?? (_animator = GetComponent<Animator>()); }
    }
    
    private TaskInfo _task;
    private Storage _storage;

    /// <summary>
    /// Keyed by task id and only ever added to, so each task's users are requested at most once per
    /// item instance.
    /// </summary>
    private Dictionary<int, Dictionary<string, object>> _cache = new Dictionary<int, Dictionary<string, object>>();
    
    public void UpdateView(TaskInfo task)
    {
      _task = task;
      _storage = Storage.GetStorage();
      
      _titleLabel.text = _task.StorageTask.Title;
      _descriptionLabel.text = _task.StorageTask.Description;
     

      Animator.SetBool("isFinished", _task.IsCompleted);
      // isHide is reset to true on every update, so a toggle made with OnQuestTitleClick does not
      // carry over to a new task.
      Animator.SetBool("isHide", true);

      // Completed tasks hide the users container and return before any cache lookup or request.
      _players.Container.SetActive(!_task.IsCompleted);
      
      if (_task.IsCompleted)
      {
        return;
      }

      // A cache hit renders the users at once, with no loader and no network call.
      if (_cache.ContainsKey(task.Id))
      {
        ShowTaskInfoUsers(_cache[task.Id]);
        return;
      }
      
      // The loader is keyed by this item, and both the error and the success handlers hide it.
      LoaderScreenController.ShowLoader(this);
      var command = new TaskInfoCommand(task.Id);
      command.OnError = error =>
      {
        LoaderScreenController.HideLoader(this);
        Notification.Show(_storage.GetPhrase("TaskInfoNetworkError"), Notification.NotificationScreenType.Notification);
      };
      command.OnSuccess = data =>
      {
        LoaderScreenController.HideLoader(this);
        // The data is cached under the id captured in this call, not under the current _task.
        _cache.Add(task.Id, data);
         
        ShowTaskInfoUsers(data);
      };
      CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
    }

    private void ShowTaskInfoUsers(Dictionary<string, object> data)
    {
      // The "users" key is optional. Its value is a CMixArray, and each value in its Dynamic
      // dictionary is itself a CMixArray describing one user.
      var users = data.ContainsKey("users")
        ? (data["users"] as AmfData.CMixArray).Dynamic
        : null;
         
      if (users == null || users.Count == 0)
      {
        // On the paths from UpdateView the task is not completed, so this hides the container when
        // there are no users.
        _players.Container.SetActive(_task.IsCompleted);
        return;
      }
         
      // Rows from an earlier task are cleared before the new rows are filled in.
      _players.Clear();
      _players.FillWithItems<object, TaskInfoUserRow>(users.Values.ToList(), (info, view) => view.Init((info as AmfData.CMixArray).Dynamic));
    }

    [UsedImplicitly]
    public void OnQuestTitleClick()
    {
      Animator.SetBool("isHide", !Animator.GetBool("isHide"));
    }

    [UsedImplicitly]
    public void OnGoToGoalClick()
    {
      // Only the first target decides where to go; a task with no targets does nothing.
      if (_task.StorageTask.Targets.Count == 0)
      {
        return;
      }
      
      var userInfo = ServerSide.UserInfo.GetUserInfo();
      var storage = Storage.GetStorage();

      var target = _task.StorageTask.Targets.First();

      switch (target.StatisticType)
      {
        case Target.StatisticE.TerrorsWin:
          // If no terror is found now, navigation is deferred until a terror point is received,
          // and the globe then opens at that point.
          var easiestTerror = FocusLastFightController.FindEasiestTerror(storage, userInfo);
          if (easiestTerror != null)
          {
            StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, Utils.WrapToContext(easiestTerror.PointId)));
          }
          else
          {
            TerrorsChecker.WhenTerrorPointReceived().Then(point => StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, Utils.WrapToContext(point.PointId))));
          }
          break;
        case Target.StatisticE.FinishMission:
          var finishMissionTargetData = target.DataAsFinishMission();
          var missionContext = Utils.WrapToContext(finishMissionTargetData.ObjectId.Point.Id);
         
          StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, missionContext));
          break;
        case Target.StatisticE.ProductionAdd:
        case Target.StatisticE.ProductionComplete:
          StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.WeaponProduction));
          break;
        case Target.StatisticE.StudyTechnology:
          var studyTechnologyData =  target.DataAsStudyTechnology();
          var userTechnology = userInfo.Technologies.FirstOrDefault(userTech => userTech.Id == studyTechnologyData.ObjectId.Id);
          // A technology that is missing from the user's list or is locked leads nowhere.
          if (userTechnology == null || userTechnology.State.CurrentValue == UserInfo.Technology.StateE.Locked)
          {
            // technology is locked 
            break;
          }
          
          switch (userTechnology.State.CurrentValue)
          {
            // ReadyForReceive loads the lab scene and takes the technology once loading finishes.
            // NotAvailable opens the laboratory screen, and any other state opens the info screen
            // for that technology.
            case UserInfo.Technology.StateE.ReadyForReceive:
              StartCoroutine(OpenBaseLocation(BottomConroller.BaseSceneType.Lab, () => TechnologiesList.TechnologyHandler.TakeTechnology(userTechnology)));
              break;
            case UserInfo.Technology.StateE.NotAvailable:
              StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Lab, ScreenType.Laboratory));
              break;
            default:
              var context = Utils.WrapToContext(userTechnology);
              StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Lab, ScreenType.TechnologyInfo, context));
              break;
          }
          break;
        case Target.StatisticE.CompanionUpgrade:
          // This case passes a bare object as context instead of a wrapped value.
          var companionsContext = new object();
          StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Hangar, ScreenType.CompanionsProfile, companionsContext));
          break;
        case Target.StatisticE.MinesBuild:
          var mine = userInfo.Mines.Points.Find(info => !info.IsMineBuilded.CurrentValue);
          // Opens the globe at the first unbuilt mine, or with -1 when every mine is built.
          var unbuiltMineContext = Utils.WrapToContext(mine != null ? mine.GlobePointId : -1);
          StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, unbuiltMineContext));
          break;
        case Target.StatisticE.DialogComplete:
          var dialogCompleteData = target.DataAsDialogComplete();
          var sceneType = dialogCompleteData.BaseLocation.ToBaseSceneType();
          // A dialog whose location maps to None produces no navigation.
          if (sceneType != BottomConroller.BaseSceneType.None)
          {
            StartCoroutine(OpenBaseLocation(sceneType));
          }
          break;
        case Target.StatisticE.DroneSend:
          // Picks the built mine with the largest positive mined count; for example, with counts
          // 0, 3 and 7 the mine with 7 is chosen. If there is no such mine, the fallback is -1.
          var mineInfo = userInfo.Mines.Points.ToList().FindAll(info => info.IsMineBuilded.CurrentValue && info.MinedCount.CurrentValue > 0).FindMax(info => info.MinedCount.CurrentValue);
          var droneMineContext = Utils.WrapToContext(mineInfo != null ? mineInfo.GlobePointId : -1);
          StartCoroutine(OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, droneMineContext));
          break;
        default:
          Debug.LogError("Unknown task goal: " + target.StatisticType);
          break;
      }
    }
    
    private IEnumerator OpenScreen(BottomConroller.BaseSceneType sceneType, ScreenType screenType, object context = null)
    {
      // For the globe, yielding null resumes on the next frame; every other screen waits for the
      // end of the frame instead.
      yield return screenType == ScreenType.GlobeScreen ? null : new WaitForEndOfFrame();

      CommandsStreams.Main.OnNext("UIManager.back");
      BottomConroller.OpenScreen(sceneType, screenType, context);
    }
    
    private IEnumerator OpenBaseLocation(BottomConroller.BaseSceneType sceneType, System.Action onFinish = null)
    {
      yield return new WaitForEndOfFrame();

      CommandsStreams.Main.OnNext("UIManager.back");
      // onFinish may be null, which is the case for a DialogComplete target.
      CommandsStreams.Main.OnNext("BottomConroller.LoadSceneWithCallback", sceneType, onFinish);
    }
  }
}
