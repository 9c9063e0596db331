/*
 * Drives a battle HUD move button: it forwards touches to the PlayerController and highlights when
 * a PsiSphere of the player's group lies in the button's direction. Awake subscribes to command
 * streams for sphere spawn and unspawn, for following start and stop, and for map point changes,
 * and each of these ends in UpdateCollectables. That method picks a reference map point near the
 * player, counts the point-to-point moves needed to reach each sphere on this side, and lets
 * subclasses decide through UpdateForCollectable and NeedReset whether to show the button's state
 * or call Reset.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Yarx;
using Assets.Scripts.Common;

namespace GamePlay.BattleHUD
{
    [RequireComponent(typeof(Animator))]
    public abstract class MoveButtonBase : MonoBehaviour
    {
        /// <summary>
        /// Sets which side this button moves toward; the touch handlers treat any value other than
        /// Left as Right.
        /// </summary>
        public Network.MoveData.Direction Direction;

        [SerializeField]
        private Image _indicatorImage;

        [SerializeField]
        protected PlayerController _playerController;

        [SerializeField]
        private Image _horizontalImage;

        [SerializeField]
        private Image _verticalImage;

        /// <summary>
        /// Holds every command-stream subscription made in Awake, so that OnDestroy can dispose all
        /// of them together.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Set from Connector.MapPointsChanged; when _nextPoint is null, the reference point and
        /// the floor checks fall back to _currentPoint alone.
        /// </summary>
        private MapPoint _currentPoint;
        private MapPoint _nextPoint;
        protected Animator _animator;

        protected abstract bool UpdateForCollectable(int movementsCount);

        /// <summary>
        /// Transforms of the spawned spheres of the player's group, added and removed by the
        /// PsiSphere handlers.
        /// </summary>
        private List<Transform> _collectableObjects = new List<Transform>();

        private void Awake()
        {
            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<Network.PsiSphere>("PsiSphere.EventSpawned", OnPsiSphereSpawned),
                CommandsStreams.Main.Subscribe<Network.PsiSphere>("PsiSphere.EventUnspawned", OnPsiSphereUnspawned),
                CommandsStreams.Main.Subscribe("MovementAgent.startFollowing", UpdateCollectables),
                CommandsStreams.Main.Subscribe("MovementAgent.stopFollowing", UpdateCollectables),
                CommandsStreams.Main.Subscribe<Network.PointsStateData>("Connector.MapPointsChanged", OnMapPointsChanged)
            };

            _animator = GetComponent<Animator>();
            // Reset runs at start so that the indicator and the subclass state begin hidden until
            // a sphere is found.
            Reset();
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnEnable()
        {
            // The subscriptions stay active from Awake to OnDestroy, even while the button is
            // disabled; this recomputes the shown state whenever the button is enabled.
            UpdateCollectables();
        }

        public void OnTouchDown()
        {
            if (Direction == Network.MoveData.Direction.Left)
            {
                _playerController.MoveLeftDown();
            }
            else
            {
                _playerController.MoveRightDown();
            }
        }

        public virtual void OnTouchUp()
        {
            if (Direction == Network.MoveData.Direction.Left)
            {
                _playerController.MoveLeftUp(1);
            }
            else
            {
                _playerController.MoveRightUp(1);
            }
        }

        private void UpdateCollectables()
        {
            var playerUnit = Unit.GetPlayerUnit();
            // With no player unit, nothing changes, not even a reset.
            if (playerUnit == null)
            {
                return;
            }

            // needReset is cleared only when a subclass accepts a sphere, so an empty list or a
            // list with no accepted sphere ends in Reset. A NeedReset hit sets it back to true and
            // stops the loop, so in MoveButtonFar a one-move sphere on this side resets the button
            // even if a farther sphere was already accepted.
            bool needReset = true;

            foreach (var collectable in _collectableObjects)
            {
                var collectablePosition = collectable.transform.position;
                var initialPoint = GetPlayerMapPoint(collectablePosition);
                // The sign of x in the reference point's local space decides the side: x > 0
                // counts as right, and x <= 0, including a sphere exactly on the point, counts as
                // left.
                var inversedPosition = initialPoint.transform.InverseTransformPoint(collectablePosition);

                bool rightDirectionToCollectable = inversedPosition.x > 0 && Direction == Network.MoveData.Direction.Right;
                bool leftDirectionToCollectable = inversedPosition.x <= 0 && Direction == Network.MoveData.Direction.Left;
                if (!rightDirectionToCollectable && !leftDirectionToCollectable)
                {
                    // Skips a sphere that lies the other way and moves on to the next one.
                    continue;
                }

                int movementsCount = GetMovementsCount(initialPoint, collectable.position);
                if (NeedReset(movementsCount))
                {
                    needReset = true;
                    break;
                }

                if (UpdateForCollectable(movementsCount))
                {
                    // The indicator image is shown only when IsDiffFloor reports the same floor,
                    // but the sphere still counts as accepted either way.
                    if (!IsDiffFloor(initialPoint))
                    {
                        _indicatorImage.gameObject.SetActive(true);
                    }

                    needReset = false;
                }
                
            }

            if (needReset)
            {
                Reset();
            }
        }

        protected virtual void Reset()
        {
            _indicatorImage.gameObject.SetActive(false);
        }

        protected virtual bool NeedReset(int movementsCount)
        {
            return false;
        }

        /// <summary>
        /// Walks neighbour points toward the sphere and counts one for the first step plus one for
        /// each further point that still sees the sphere on the same side; the walk stops when the
        /// side flips or the chain ends. Example: for a sphere between the 2nd and 3rd points to
        /// the right, right1 still sees it on the right (2), right2 still sees it on the right (3),
        /// right3 sees it on the left, so the result is 3.
        /// </summary>
        protected int GetMovementsCount(MapPoint initialPoint, Vector3 collectablePosition)
        {
            Vector3 inversedPosition = initialPoint.transform.InverseTransformPoint(collectablePosition);
            bool rightDirection = inversedPosition.x > 0;

            System.Func<MapPoint, MapPoint> pointFunction =
                (MapPoint point) => rightDirection ? 
                point.GetRightPoint() : point.GetLeftPoint();

            int mvCount = 1;
            MapPoint tPoint = pointFunction(initialPoint);
            while (tPoint != null)
            {
                bool inversedPositionXBigger =
                    tPoint.transform.InverseTransformPoint
                        (collectablePosition).x > 0.0f;
                if (inversedPositionXBigger != rightDirection)
                {
                    break;
                }

                mvCount++;
                tPoint = pointFunction(tPoint);
            }

            return mvCount;
        }

        /// <summary>
        /// With no next point, the current point is the reference. If the two points see the sphere
        /// on opposite sides, the sphere lies between them, and the point closer to the player
        /// wins; the variable there holds the player's position. Otherwise the method takes the
        /// point whose local x to the sphere has the larger magnitude.
        /// </summary>
        private MapPoint GetPlayerMapPoint(Vector3 collectPosition)
        {
            Unit playerUnit = Unit.GetPlayerUnit();
            if(_nextPoint == null)
            {
                return _currentPoint;
            }

            Vector3 currentInversedPosition = _currentPoint.transform.InverseTransformPoint(collectPosition);
            Vector3 nextInversedPosition = _nextPoint.transform.InverseTransformPoint(collectPosition);

            bool currentXPositive = currentInversedPosition.x > 0;
            bool nextXPositive = nextInversedPosition.x > 0;
            if(nextXPositive != currentXPositive)
            {
                var collectablePosition = playerUnit.transform.position;
                float currentDist = (collectablePosition - 
                    _currentPoint.transform.position).sqrMagnitude;
                float nextDist = (collectablePosition - 
                    _nextPoint.transform.position).sqrMagnitude;
                return currentDist < nextDist ? _currentPoint : _nextPoint;
            }

            return Mathf.Abs(nextInversedPosition.x) > Mathf.Abs(currentInversedPosition.x) ?
                _nextPoint : _currentPoint;
        }

        private void OnPsiSphereSpawned(Network.PsiSphere psiSphere)
        {
            var playerUnit = Unit.GetPlayerUnit();
            // Spheres of other groups, and spheres that arrive before a player unit exists, are
            // never tracked.
            if (playerUnit == null || playerUnit.GroupId != (int)psiSphere.Group)
            {
                return;
            }
            Debug.Log(Utils.F("playerUnit.GroupId: {0}, psiSphere.Group: {1}",
                playerUnit.GroupId, (int)psiSphere.Group));

            _collectableObjects.Add(psiSphere.transform);
            UpdateCollectables();
        }

        private void OnPsiSphereUnspawned(Network.PsiSphere psiSphere)
        {
            // Refreshes only when the transform was actually tracked.
            if (_collectableObjects.Remove(psiSphere.transform))
            {
                UpdateCollectables();
            }
        }

        private void OnMapPointsChanged(Network.PointsStateData data)
        {
            _currentPoint = MapPoint.GetPoint(data.CurrentPointId);
            _nextPoint = MapPoint.GetPoint(data.NextPointId);

            // With no next point, a missing neighbour on a side means no further point lies that
            // way, so the button for that side gets its release call.
            if (_nextPoint == null)
            {
                if (_currentPoint.GetRightPoint() == null)
                {
                    UnlockButton(Network.MoveData.Direction.Right);
                }

                if (_currentPoint.GetLeftPoint() == null)
                {
                    UnlockButton(Network.MoveData.Direction.Left);
                }
            }

            UpdateCollectables();
        }

        /// <summary>
        /// Each button instance acts only for its own Direction and then sends the Up call with a
        /// single move.
        /// </summary>
        private void UnlockButton(Network.MoveData.Direction direction)
        {
            if (direction != Direction)
            {
                return;
            }

            if (Direction == Network.MoveData.Direction.Right)
            {
                _playerController.MoveRightUp(1);
            }

            if (Direction == Network.MoveData.Direction.Left)
            {
                _playerController.MoveLeftUp(1);
            }
        }

        /// <summary>
        /// Returns true when the point's floor differs from the current point's; whenever a next
        /// point is set, it returns false.
        /// </summary>
        private bool IsDiffFloor(MapPoint point)
        {
            if (_nextPoint != null)
            {
                return false;
            }
            else
            {
                int pointFloorNumber = (int) point.FloorNumber;
                return pointFloorNumber - (int)_currentPoint.FloorNumber == 0 ? false : true;            
            }
        }

        private void SetActiveImage(bool isDefault)
        {
            _horizontalImage.gameObject.SetActive(isDefault);
            _verticalImage.gameObject.SetActive(!isDefault);
        }
    }
}
