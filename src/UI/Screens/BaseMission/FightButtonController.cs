/*
 * Keeps a fight button floating over the selected globe point and labels it by the point's type.
 * While enabled, it listens for point selection and for raycast checks. A selection stores the
 * point and, as anchor, the transform of the point's first collider. A raycast check tells whether
 * a screen position hits the button's graphics. Each LateUpdate asks the globe controller for its
 * camera and projects the anchor into the parent rect. OnFight forwards the press to the selected
 * GlobePoint, and mine points subscribe to their attack state so the label follows it.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.Globe;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.BaseMission
{
    public partial class FightButtonController : MonoBehaviour
    {
        public const string EVENT_HIDE = "FightButtonController.hide";
        public const string EVENT_CLICK = "FightButtonController.click";
        public const string EVENT_CHECK_RAYCAST = "FightButtonController.checkRayCast";

        [SerializeField] private Text _label;
        private Camera _uiCamera;
        private CompositeDisposable _subscriptions;
        private Transform _anchor;
        private GlobePoint _point;
        private GraphicRaycaster _raycaster;
        private CompositeDisposable _mineSubscription;
        private ServerSide.UserInfoComponents.MineInfo _selectedMine;

        private void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                // The canvas camera is kept for the screen-to-local conversion in LateUpdate; if
                // there is no canvas it stays null.
                _uiCamera = canvas.worldCamera;
            }
        }

        public void OnEnable()
        {
            if (_label == null)
            {
                _label = GetComponentInChildren<Text>();
            }

            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<GlobePoints, Transform>("GlobePoint.selectPoint", OnSelect),
                CommandsStreams.Main.Subscribe<Vector2, System.Action>(EVENT_CHECK_RAYCAST, OnCheckRaycast),
            };
            // Clearing the anchor keeps LateUpdate idle after each enable until a point is
            // selected.
            _anchor = null;
        }

        public void OnDisable()
        {
            // Both groups are disposed, so a disabled button stops reacting to selections and to
            // the selected mine's attack state.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _mineSubscription);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnFight()
        {
            if (_point == null)
            {
                return;
            }

            _point.Fight();
        }

        private void OnSelect(GlobePoints data, Transform pointTransform)
        {
            // A new selection first drops the previous mine's attack subscription, so an old mine
            // cannot overwrite the label.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _mineSubscription);
            _selectedMine = null;
            _point = pointTransform.GetComponent<GlobePoint>();


            // The anchor is the first Collider found on the point or its children, not the point's
            // root transform.
            _anchor = pointTransform.GetComponentInChildren<Collider>().transform;


            var authServer = AuthServer.Get();
            // Without an auth server, the point and anchor are already stored but the label keeps
            // its previous text.
            if (authServer == null)
            {
                return;
            }

            var pointType = data.GetCurrentType();
            SetLabel(pointType);
        }

        private void SetLabel(GlobePoints.TypeE pointType)
        {
            string alias;
            switch (pointType)
            {
                case GlobePoints.TypeE.mission:
                    alias = "GlobeMissionButton";
                    break;
                case GlobePoints.TypeE.pvp:
                    alias = "GlobePVPButton";
                    break;
                // Terror points reuse the mission button text.
                case GlobePoints.TypeE.terror:
                    alias = "GlobeMissionButton";
                    break;
                case GlobePoints.TypeE.blakeBase:
                    alias = "GlobeBaseButton";
                    break;
                case GlobePoints.TypeE.mine:
                    var userInfo = ServerSide.UserInfo.GetUserInfo();
                    // Mines are looked up by the selected point's data Id. The label is set by the
                    // IsAttacked callback rather than here, which is why this case returns before
                    // the shared SetLabel call.
                    _selectedMine = userInfo.Mines.UserPointByGlobePointId[_point.Data.Id];
                    Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _mineSubscription);
                    _mineSubscription = new CompositeDisposable()
                    {
                        _selectedMine.AttackInformation.IsAttacked.Subscribe(SetMineLabel),
                    };
                    return;
                case GlobePoints.TypeE.dailyBonuses:
                    alias = "DailyQuestButton";
                    break;
                case GlobePoints.TypeE.citadel:
                    alias = "GlobeCitadelButton";
                    break;
                case GlobePoints.TypeE.stash:
                    alias = "GlobeStashButton";
                    break;
                case GlobePoints.TypeE.terrorFailed:
                    alias = "GlobeTerrorFailedButton";
                    break;
                case GlobePoints.TypeE.enemyBase:
                    alias = "GlobeEnemyBaseButton";
                    break;
                case GlobePoints.TypeE.None:
                default:
                    // None and any type without a case get an empty alias.
                    alias = string.Empty;
                    break;
            }

            SetLabel(alias);
        }

        private void SetLabel(string alias)
        {
            _label.text = GeneratorUtils.GetPhrase(Storage.GetStorage(), alias);
        }

        private void SetMineLabel(bool attacked)
        {
            var alias = attacked ? "GlobeMissionButton" : "GlobeMineButton";
            SetLabel(alias);
        }

        private void OnCheckRaycast(Vector2 position, System.Action onHit)
        {
            var raycaster = GetGraphicRaycaster();
            if (raycaster != null)
            {
                var pointerEventData = new PointerEventData(null);
                pointerEventData.position = position;
                var results = new List<RaycastResult>();
                raycaster.Raycast(pointerEventData, results);
                // Each hit whose parent is this button's transform calls onHit, so several child
                // graphics under one position can call it more than once. Hits on the button's own
                // graphic or on deeper descendants do not count.
                results.ToList().ForEach(item =>
                {
                    if (item.gameObject.transform.parent == transform)
                    {
                        onHit();
                    }
                });
            }
        }

        private GraphicRaycaster GetGraphicRaycaster()
        {
            if (_raycaster == null)
            {
                // The search starts at the hierarchy root; the raycaster is cached only once
                // found, so a miss is retried on the next check.
                _raycaster = transform.root.GetComponentInParent<GraphicRaycaster>();
            }
            return _raycaster;
        }

        private void LateUpdate()
        {
            if (_anchor == null)
            {
                return;
            }

            CommandsStreams.Main.OnNext("GlobeUIController.getCamera",
                (System.Action<Camera, Vector3, float>)((camera, scale, ratio) =>
                {
                    // The world offset is scaled by the globe scale reported with the camera, and
                    // the screen point is divided by ratio before becoming a local point of the
                    // parent RectTransform.
                    var offsetPosition = camera.WorldToScreenPoint(_anchor.position + Vector3.Scale(_offset, scale)) / ratio;
                    Vector2 localPoint;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform,
                        offsetPosition, _uiCamera, out localPoint);
                    GetComponent<RectTransform>().localPosition = localPoint;
                }));
        }
    }
}
