/*
 * Renders the player's model for the base defence result. While enabled, it listens on the main
 * command stream for EVENT_INITIALIZE, which carries a BaseDefenceContext, and for EVENT_RESET,
 * which releases the texture. Initialize points this object's camera at the context's RawImage
 * through a pooled render texture built in late update. It then shows either the win background
 * with the first Z-sorted place or the defeat background with the defeat place. When the model has
 * loaded, its animator gets the PvP controller, a speed, a position pose and a weapon type.
 */
using System.Collections.Generic;
using Common;
using Common.Scheduler;
using Network;
using ServerData;
using Tools;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;

namespace UI.Screens.MissionRewards {
  public class BaseWinnerShower : MonoBehaviour {
    public const string EVENT_INITIALIZE = "BaseWinnerShower.setPlayer";
    public const string EVENT_RESET = "BaseWinnerShower.reset";

    [SerializeField]
    private Camera                         _camera;

    /// <summary>
    /// Only index 0 is used here, for the winner.
    /// </summary>
    [SerializeField]
    private Place[]                        _placesSortedByZ;

    [SerializeField]
    private Place                          _defeatPlace;

    [SerializeField]
    private GameObject                     _defeatBackground;

    [SerializeField]
    private GameObject                     _winBackground;

    [SerializeField]
    private RuntimeAnimatorController _pvpRuntimeAnimatorController;

    /// <summary>
    /// Holds both stream subscriptions; it is rebuilt in OnEnable and disposed in OnDisable.
    /// </summary>
    private CompositeDisposable _subscriptions;
    private RenderTexture _texture;

    [System.Serializable]
    private class Place {
      public GameObject           Root;
      public CustomPlayerLoader   PlayerModelLoader;
    }

    private void Initialize(BaseDefenceContext context) {
      bool isDefeat = context.WinStatus == GameOverData.Status.Defeat;
      var bestWeaponId = context.BestWeaponId;
      AcceptData.Player player = context.Player;
      SetTarget(context.Target);

      if (isDefeat) {
        InitializeDefeatedModel(player);
      } else {
        InitializeWinnerModel(player, bestWeaponId);
      }
    }

    private void OnReset() {
      TexturesPool.Instance.Release(ref _texture);
    }

    private void SetTarget(RawImage rawImage) {
      // As on the rewards screen, the camera is activated but disabled, the old texture is
      // returned to the pool, and the new one is made during late update.
      _camera.gameObject.SetActive(true);
      _camera.enabled = false;
      TexturesPool.Instance.Release(ref _texture);

      System.Action action = () => { _texture = CameraTools.CreateRenderTexture(_camera, rawImage); };

      var lateUpdateAction = ScheduledActionFactory.CreateCurrentFrameAction(action);
      CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", lateUpdateAction);
    }

    private void InitializeWinnerModel(AcceptData.Player player, int bestWeaponId) {
      _winBackground.SetActive(true);
      _defeatBackground.SetActive(false);

      _placesSortedByZ[0].Root.SetActive(true);
      LoadPlayerModel(_placesSortedByZ[0],
                      player,
                      0,
                      false,
                      bestWeaponId);
    }

    private void InitializeDefeatedModel(AcceptData.Player player) {
      _winBackground.SetActive(false);
      _defeatBackground.SetActive(true);

      LoadPlayerModel(_defeatPlace,
                      player,
                      0,
                      true);
    }

    /// <summary>
    /// A bestWeaponId below zero, including the default -1, falls back to the player's first
    /// weapon, so the defeat path always uses it. The index and the loose flag are passed on to the
    /// animator once loading finishes.
    /// </summary>
    private void LoadPlayerModel(Place place, AcceptData.Player player, int index, bool loose = false, int bestWeaponId = -1) {
      var weaponId = bestWeaponId >= 0 
                       ? bestWeaponId
                       : player.FirstWeaponItemId;
      
      place.PlayerModelLoader.Load(
                                   player.ArmorId,
                                   weaponId,
                                   (loadedPlayer) => {
                                                       UpdateLoadedPlayerAnimator(loadedPlayer,
                                                                                  index,
                                                                                  loose, weaponId);
                                                     });
    }

    private void UpdateLoadedPlayerAnimator(GameObject playerModel, int place, bool loose, int weaponId) {
      var animator                     = playerModel.GetComponentInChildren<Animator>();
      animator.runtimeAnimatorController = _pvpRuntimeAnimatorController;
      // Speed grows by 0.1 per place index, so place 0 runs at 0.9 and place 2 at 1.1. Position is
      // 4 for a loss and place + 1 otherwise, which gives the winner 1.
      var speed  = 0.9f + place * 0.1f;
      animator.speed = speed;
      animator.SetInteger("Position",
                          loose
                            ? 4
                            : place + 1);

      Storage storage = Storage.GetStorage();
      var weaponKind = storage.GetWeaponType(weaponId);
      // Weapon kinds outside these four leave the WeaponType parameter untouched.
      var weaponsValues = new Dictionary<WeaponKinds, int>
      {
        {WeaponKinds.submachine_gun, 1},
        {WeaponKinds.shot_gun, 2},
        {WeaponKinds.machine_gun, 3},
        {WeaponKinds.sniper_rifle, 4}};
      int weaponType;
      if (weaponsValues.TryGetValue(weaponKind, out weaponType)) {
        animator.SetInteger("WeaponType", weaponType);
      }
    }

    private void OnEnable() {
      // Any earlier subscription set is disposed before the two handlers are registered again.
      Utils.DisposeAndSetNull(ref _subscriptions);
      _subscriptions
        = new CompositeDisposable {
          CommandsStreams.Main.Subscribe<BaseDefenceContext>(EVENT_INITIALIZE, Initialize),
          CommandsStreams.Main.Subscribe(EVENT_RESET, OnReset)
        };
    }

    private void OnDisable() {
      Utils.DisposeAndSetNull(ref _subscriptions);
      TexturesPool.Instance.Release(ref _texture);
    }
  }
}
