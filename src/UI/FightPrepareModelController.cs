/*
 * Lays out the models on the mission-prepare screen for a game mode. Start subscribes to two
 * command events. One arranges the Blake model, the companion root and the PVP root for a mode and
 * co-op state; the other loads a faction background. Start also builds the co-op helper that
 * ShowModels uses. Enabling and disabling this object switches the background loader on and off
 * with it. Initialize moves a camera under the camera anchor and applies the stored camera
 * settings.
 */
namespace UI
{
    using Assets.Scripts.Common;
    using GamePlay;
    using ServerData;
    using ServerSide;
    using ServerSide.UserInfoComponents;
    using System;
    using UI.Screens.FightPrepare;
    using UI.Screens.FightPrepare.Coop;
    using UnityEngine;
    using Yarx;

    public class FightPrepareModelController : MonoBehaviour, IScreenModelController, IDisposable
    {
        public const string EVENT_SHOW_MODELS = "FightPrepareScreenModelSettingsController.ShowModels";
        public const string EVENT_SET_FRACTION_BACKGROUND = "FightPrepareCharacterView.eventSetFractionBackground";

        [SerializeField]
        private Transform _cameraParent;

        [SerializeField]
        private CameraSettings _cameraSettings;

        [SerializeField]
        private GameObject _pvpBlakeRoot;

        [SerializeField]
        private GameObject _pveBlakeRoot;

        [SerializeField]
        private DragRotation _companionRoot;

        [SerializeField]
        private GameObject _blake;

        [SerializeField]
        private Material _hologramMaterial;

        [SerializeField]
        private GameObject _hologramBlakeEffect;

        [SerializeField]
        private BackgroundLoader _backgroundLoader;

        private CoopScreenModelController _coopScreenModelController;
        private CompositeDisposable _subscriptions;

        // IScreenModelController

        public GameObject GameObject
        {
            get
            {
                return this.gameObject;
            }
        }

        public ScreenType ScreenType
        {
            get
            {
                return ScreenType.MissionPrepare;
            }
        }

        // MonoBehaviour

        private void Start()
        {
            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<GameMode, CoopController.CoopState>(
                    EVENT_SHOW_MODELS, this.ShowModels),
                CommandsStreams.Main.Subscribe<Fractions>(
                    EVENT_SET_FRACTION_BACKGROUND, this.OnSetFraction)
            };

            // ShowModels uses this, so it has to exist before the first show event is handled.
            this._coopScreenModelController = new CoopScreenModelController(
                this._hologramBlakeEffect, 
                this._hologramMaterial);
        }

        private void OnEnable()
        {
            this._backgroundLoader.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            this._backgroundLoader.gameObject.SetActive(false);
        }
        
        private void OnSetFraction(Fractions fraction)
        {
            this._backgroundLoader.Load(fraction);
        }

        private void ShowModels(GameMode gameMode, CoopController.CoopState coopState)
        {
            var userInfo = UserInfo.GetUserInfo();
            var equippedCompanion = userInfo.GetEquippedCompanion();

            // The companion root is visible only outside PVP and only when a companion is
            // equipped; its drag rotation is reset on every call.
            this._companionRoot.gameObject.SetActive(gameMode != GameMode.PVP && equippedCompanion != null);
            this._companionRoot.ResetRotation();

            // The co-op Blake is hidden on every call and shown again only in the COOP branch
            // below.
            this._coopScreenModelController.HideBlake();
            this._pveBlakeRoot.SetActive(gameMode != GameMode.PVP);
            // The PVP root is active for every mode except PVE and COOP. Example: PVP gives PVE
            // root off and PVP root on; COOP gives PVE root on and PVP root off.
            this._pvpBlakeRoot.SetActive(gameMode != GameMode.PVE && gameMode != GameMode.COOP);

            if (gameMode == GameMode.PVP)
            {
                this._blake.SetActive(false);
            }
            else
            {
                this._blake.SetActive(true);
                // Local values are kept on reparenting, then ShowModel resets them to the root's
                // origin and identity rotation.
                this._blake.transform.SetParent(this._pveBlakeRoot.transform, worldPositionStays: false);
                this.ShowModel(this._blake);

                // Modes other than PVE and COOP send no companion command.
                switch (gameMode)
                {
                    case GameMode.PVE:
                        CommandsStreams.Main.OnNext(
                            "CompanionModelLoader.loadCompanionModel",
                            equippedCompanion);
                        break;
                    case GameMode.COOP:
                        // In co-op the companion model is removed, and the co-op Blake is placed
                        // under the companion root instead.
                        CommandsStreams.Main.OnNext("CompanionModelLoader.destroyCompanionModel");

                        this._coopScreenModelController.ShowBlake(
                            this._companionRoot.transform,
                            coopState);
                        break;
                }
            }
        }

        /// <summary>
        /// Zeroes local position and rotation, then enables each Renderer that ForEachChild passes
        /// in.
        /// </summary>
        private void ShowModel(GameObject model)
        {
            model.transform.localRotation = Quaternion.identity;
            model.transform.localPosition = Vector3.zero;

            model.ForEachChild<Renderer>(childRenderer =>
            {
                childRenderer.enabled = true;
            });
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        public void Initialize(Camera camera)
        {
            // Setting parent keeps the camera's world position; the stored settings are applied
            // after reparenting.
            camera.transform.parent = this._cameraParent;
            this._cameraSettings.ApplyToCamera(camera);
        }

        public void Dispose()
        {
        }
    }
}
