/*
 * Entry screen for drone info. Awake collects every IDroneScreenComponent below it, including
 * inactive ones. InitWithContext builds one DroneController from the context's globe point and
 * mine, and hands it to each component and then to DroneSelection. Disabling disposes the
 * controller and the components, so the screen needs InitWithContext again before it is reused.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Mine.Drones
{
    [UiScreen(Type = ScreenType.DronesInfo)]
    public class DronesScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private DroneSelection _droneSelection;
        private IDroneScreenComponent[] _droneComponents;
        private DroneController _droneController;
        private bool _isUpgradeMode;

        private void Awake()
        {
            _droneComponents = GetComponentsInChildren<IDroneScreenComponent>(true);
        }

        public void InitWithContext(object context)
        {
            ServerData.GlobePoints globePoint = Utils.GetFromContext<ServerData.GlobePoints>(context);
            MineInfo mineInfo = Utils.GetFromContext<MineInfo>(context);
            // Opening without a globe point means upgrade mode.
            _isUpgradeMode = globePoint == null;
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;
            _droneController = new DroneController(storage, userInfo, mineInfo, _isUpgradeMode, null);
            for (int i = 0; i < _droneComponents.Length; i++)
            {
                _droneComponents[i].Initialize(_droneController, userInfo, globePoint, storage, _isUpgradeMode);
            }
            // Components are initialized first, so their EVENT_DRONE_SELECTED subscriptions exist
            // before DroneSelection makes its first selection.
            _droneSelection.Initialize(_droneController);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _droneController);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _droneController);
            if (_droneComponents != null)
            {
                for (int i = 0; i < _droneComponents.Length; i++)
                {
                    _droneComponents[i].Dispose();
                }
            }
        }
    }
}
