/*
 * Moves a drone model along its DronePath while its DroneInfo reports being in flight. Each frame,
 * a coroutine places the drone at the info's flight percent, kept away from the path ends, and
 * turns it toward a point a little further along. A flight starts from Initialize, from OnEnable
 * if Initialize ran while the object was inactive, and on each "DronesServerInformations.Updated"
 * event; _isInFlight stops a second coroutine from starting. When a flight ends, the coroutine
 * publishes that same event.
 */
using ServerSide;
using ServerSide.UserInfoComponents;
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.BaseMission
{
    public class FlyingDrone : MonoBehaviour
    {
        [SerializeField] private float _heightOffset = 0.05f;
        [SerializeField] private float _startEndOffsetLength = 0.5f;

        private float _startEndOffsetPercent;
        public DronePath Path { get; private set; }

        public DroneInfo Info { get; private set; }

        private CompositeDisposable _subscriptions;
        private Transform _globeTransform;
        private Coroutine _flightCoroutine;
        /// <summary>
        /// Set when Initialize runs while the object is inactive, so that OnEnable starts the
        /// flight; it is never cleared, so later enables also try.
        /// </summary>
        private bool _needStartFlightOnEnablingGameObject;
        private bool _isInFlight;

        public void Initialize(DroneInfo droneInfo, DronePath dronePath)
        {
            Info = droneInfo;
            Path = dronePath;
            // Path points are in the parent's local space, so the parent is treated as the globe.
            _globeTransform = transform.parent;
            if (gameObject.activeInHierarchy)
            {
                StartFlightIfNeed();
            }
            else
            {
                _needStartFlightOnEnablingGameObject = true;
            }
        }

        private void OnEnable()
        {
            CreateSubscriptions();
            if (_needStartFlightOnEnablingGameObject)
            {
                StartFlightIfNeed();
            }
        }

        private void OnDisable()
        {
            DisposeSubscriptions();
            // Clearing the flag along with stopping the coroutine lets the next enable or update
            // start a new flight.
            _isInFlight = false;
            if (_flightCoroutine != null)
            {
                StopCoroutine(_flightCoroutine);
            }
        }

        private void CreateSubscriptions()
        {
            DisposeSubscriptions();
            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", StartFlightIfNeed)
            };
        }

        private void DisposeSubscriptions()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void StartFlightIfNeed()
        {
            if (Info != null && Info.IsInFlight && !_isInFlight)
            {
                _flightCoroutine = StartCoroutine(Flight());
            }
        }

        private IEnumerator Flight()
        {
            _isInFlight = true;
            // Converts the fixed end offset into a path fraction, e.g. 0.5 over a path of length 5
            // gives 0.1.
            _startEndOffsetPercent = _startEndOffsetLength / Path.PathLength;
            while (Info != null && Info.IsInFlight)
            {
                UpdateDronePosition();
                UpdateOrientation();
                yield return null;
            }

            _isInFlight = false;
            // Publishing the update after landing makes this drone and other listeners re-check
            // their flight state.
            CommandsStreams.Main.OnNext("DronesServerInformations.Updated");
        }

        private void UpdateDronePosition()
        {
            var flightPercent = GetFlightPercentWithOffset(Info);
            transform.localPosition = Path.GetPathPoint(flightPercent, Info.IsFlightTo, _heightOffset);
        }

        private void UpdateOrientation()
        {
            // Looks 0.1 of the path ahead, clamped at the end, so near landing the drone faces the
            // path's last point.
            var orientationOffset = 0.1f;
            var flightPercent = GetFlightPercentWithOffset(Info);
            var orientationPoint =
                Path.GetPathPoint(Mathf.Clamp01(flightPercent + orientationOffset), Info.IsFlightTo, _heightOffset);

            var globePoint = _globeTransform.TransformPoint(orientationPoint);
            // The up vector points from the look point toward the globe centre.
            var upDirection = (_globeTransform.position - globePoint).normalized;
            transform.LookAt(globePoint, upDirection);
        }

        private float GetFlightPercentWithOffset(DroneInfo droneInfo)
        {
            var offset = _startEndOffsetPercent;
            var offsetTarget = 1f - _startEndOffsetPercent;
            // Maps the 0 to 1 flight percent into offset to 1 - offset; with an offset of 0.1, a
            // percent of 0 starts at 0.1, 0.5 stays 0.5, and 1 ends at 0.9.
            var flightPercentWithOffset = Mathf.Lerp(offset, offsetTarget, droneInfo.GetFlightPercent());
            return flightPercentWithOffset;
        }
    }
}
