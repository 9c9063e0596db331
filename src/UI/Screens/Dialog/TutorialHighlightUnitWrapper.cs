/*
 * Runs one tutorial step that points at a TutorialUnit. Each frame Update projects the unit's
 * target onto the UI canvas, moves the input-listener box over it, shifts the popup down when the
 * two would overlap, draws a line from the box to the popup circle and sizes four blocker rects
 * around the box. InitWithContext fills _unit and _info from the context, and Update and the
 * trigger handlers depend on those values. Completion goes through ProcessStory, which is reached
 * by a click, by a fire press followed by a configured delay, or by aiming close enough to the
 * target, depending on _info.TriggerType. ProcessStory schedules the screen close and the
 * story-progress event after _info.Duration, and only once per init.
 */
using UnityEngine;
using System.Collections;
using System;
using Assets.Scripts.Common;
using UI.Screens.Story;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Common.Scheduler;
using UI.Screens.BaseMission;
using ServerSide.Time;
using Assets.Scripts.ServerData;
using Yarx;
using Yarx.Subjects;
using ServerData;

namespace UI.Screens.Dialog
{
    [UiScreen(Type = ScreenType.TutorialHighlightUnitWrapper)]
    public class TutorialHighlightUnitWrapper : MonoBehaviour, IInitWithContext
    {

        //unit highlight part
        [SerializeField] private GameObject _wave;
        /// <summary>
        /// Anchor points at the listener's edges. Update picks one as the line's start, the left
        /// one when the listener is at or right of the popup circle on screen.
        /// </summary>
        [SerializeField] private RectTransform _leftWaveTarget;
        [SerializeField] private RectTransform _rightWaveTarget;
        [SerializeField] private GameObject _popup;
        [SerializeField] private Transform _popupCircle;
        [SerializeField] private UILineRenderer _lineRenderer;

        /// <summary>
        /// Moved over the target every frame. A touch that ends inside it counts as a click, and
        /// the blockers leave a gap exactly around it.
        /// </summary>
        [SerializeField] private RectTransform _inputListener;

        /// <summary>
        /// Sized in Update so that together they cover the listener's parent rect except for the
        /// listener box.
        /// </summary>
        [SerializeField] private RectTransform _blockerTop;
        [SerializeField] private RectTransform _blockerBottom;
        [SerializeField] private RectTransform _blockerRight;
        [SerializeField] private RectTransform _blockerLeft;

        /// <summary>
        /// All are deactivated on each InitWithContext.
        /// </summary>
        [SerializeField] private List<GameObject> _blockers;
        [SerializeField] private List<GameObject> _animationParts;

        /// <summary>
        /// Toggled by _info.ShowOnlyCircle (the first list is hidden, the second shown) and by
        /// _info.ShowOnlyHint (the third list is hidden).
        /// </summary>
        [SerializeField] private List<GameObject> _objectsForHideInSpecialMode;
        [SerializeField] private List<GameObject> _objectsForShowInSpecialMode;
        [SerializeField] private List<GameObject> _objectsForHideInOnlyHintMode;

        private TutorialUnit _unit;
        private string _phrase;

        private Camera _uiCamera;
        /// <summary>
        /// Zero means no touch began inside the listener. It is set on TouchPhase.Began and cleared
        /// when the tap completes.
        /// </summary>
        private Vector2 _firstPressPos;
        private StoryController.StoryItemHighlightUnit _info;
        /// <summary>
        /// When true, RectTransformUtility calls get a null camera, as a ScreenSpaceOverlay canvas
        /// requires.
        /// </summary>
        private bool _renderModeOverlay;

        private CompositeDisposable _subscriptions;

        private Storage _storage;
        /// <summary>
        /// GameTime value before which ProcessStory ignores every trigger.
        /// </summary>
        private float _reactionStartTime;

        private Canvas _canvas;

        /// <summary>
        /// Instance of _info.AdditionalPrefab, replaced on every init.
        /// </summary>
        private GameObject _additionalObject;
        /// <summary>
        /// The scheduled close. While it is non-null, ProcessStory schedules nothing more, and
        /// InitWithContext resets it.
        /// </summary>
        private IScheduledAction _action;

        private void Awake()
        {
            _storage = Storage.GetStorage();

            _subscriptions = new CompositeDisposable();
            // Both subscriptions stay live until OnDestroy disposes them, so they fire even before
            // InitWithContext has set _info.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Ray>("playerAimingManager.targetRayChanged", OnTargetRayChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("PlayerController.fireButtonStateChange", OnFireButtonStateChange));
        }

        private Vector2 _startPos;
        private RectTransform _popupRect;
        /// <summary>
        /// Screen rect of the popup at its resting position, used by Update's overlap test.
        /// </summary>
        private Rect _initialRect;

        private void Start()
        {
            // Captured in Start, before Update offsets the popup, so _startPos is the position
            // Update restores when there is no overlap.
            _popupRect = (RectTransform) _popup.transform;
            _startPos = _popupRect.anchoredPosition;
            _initialRect = RectTransformToScreenSpace(_popupRect);
        }

        /// <summary>
        /// Scales the local rect size by lossyScale and centres it on the transform's world
        /// position. Example: a 100x50 rect at lossyScale 2 and position (500,300) gives a size of
        /// 200x100 and the Rect (400,250,200,100).
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            return new Rect((Vector2) transform.position - (size * 0.5f), size);
        }

        private void OnFireButtonStateChange(bool press)
        {
            // Only a press (true) under the FireAndDelay trigger starts the delay.
            if (_info.TriggerType != StoryController.TriggerTypeE.FireAndDelay ||
                !press)
            {
                return;
            }

            // Coroutines cannot be started on an inactive object, hence the activeInHierarchy
            // check.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DelayAndProcessTutorial());
            }
        }

        private IEnumerator DelayAndProcessTutorial()
        {
            // Converts the TimeSpan setting to seconds. After the wait, ProcessStory still applies
            // its own start-time and single-schedule guard.
            yield return new WaitForSeconds((float) _storage.Settings.FireDelayForTutorial.TotalSeconds);
            ProcessStory();
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Can run again when the screen is reused, so it clears _action and replaces the extra
        /// prefab instance to start the step fresh.
        /// </summary>
        public void InitWithContext(object context)
        {
            _action = null;

            _unit = context.GetFromContext<TutorialUnit>();
            _phrase = context.GetFromContext<string>();

            _uiCamera = UiCamera.GetUiCamera();
            _info = context.GetFromContext<StoryController.StoryItemHighlightUnit>();

            _popup.GetComponentInChildren<Text>().text = GeneratorUtils.GetPhrase(Storage.GetStorage(), _phrase);

            _blockers.ForEach(item => item.SetActive(false));

            // Delay counts from the moment of init. Example: Delay 2 at GameTime 10 means triggers
            // before time 12 are ignored.
            _reactionStartTime = _info.Delay + GameTime.Time;

            _canvas = GetComponentInParent<Canvas>();

            // Removes the instance left by an earlier init before a new one may be created.
            if (_additionalObject != null)
            {
                Destroy(_additionalObject);
            }

            if (_info.AdditionalPrefab != null)
            {
                _additionalObject = Instantiate(_info.AdditionalPrefab, transform, false);
            }

            if (null != _canvas && _canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                _renderModeOverlay = true;
            }

            // A unit Scale of 0 is treated as 1. Example: Scale 1.5 makes the listener 1.5 times
            // larger, and the line start in Update uses the same factor.
            var scale = Mathf.Approximately(_unit.Scale, 0) ? 1 : _unit.Scale;
            ((RectTransform) _inputListener.transform).localScale = new Vector3(scale, scale, scale);

            // Animation parts are visible only when the active scene is a base scene.
            var isBaseScene = Network.Server.IsBaseScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            _animationParts.ForEach(go => go.SetVisible(isBaseScene));

            _objectsForHideInSpecialMode.ForEach(go => go.SetActive(!_info.ShowOnlyCircle));
            _objectsForShowInSpecialMode.ForEach(go => go.SetActive(_info.ShowOnlyCircle));

            _objectsForHideInOnlyHintMode.ForEach(go => go.SetActive(!_info.ShowOnlyHint));
        }

        private void Update()
        {
            // The touch check runs before the rendering guards, so clicks are detected even on
            // frames where placement is skipped.
            if (DetectTouchInListener())
            {
                OnTouch();
            }

            // Placement needs either the globe camera flag or an existing main camera. The null
            // checks also cover the time before init.
            var shouldRender = (_unit != null && _unit.UseGlobeCamera) || (Camera.main != null);
            if (_uiCamera == null || _unit == null || !shouldRender)
            {
                return;
            }

            Vector3 screenPoint = Vector3.zero;

            if (_unit.UseGlobeCamera)
            {
                // Gets the globe camera synchronously through a callback and divides the projected
                // point by the ratio it supplies. If nothing answers, screenPoint stays zero and
                // the z check below returns.
                CommandsStreams.Main.OnNext<Action<Camera, Vector3, float>>("GlobeUIController.getCamera",
                    (camera, globeScale, ratio) =>
                    {
                        screenPoint = camera.WorldToScreenPoint(_unit.Target.position) / ratio;
                    });
            }
            else
            {
                // Falls back to this object's position when the unit has no Target.
                screenPoint = Camera.main.WorldToScreenPoint((_unit.Target != null ? _unit.Target : transform).position);
            }

            //.position.z > 0f -> in front of camera
            if (!(screenPoint.z > 0f))
            {
                return;
            }

            //place listener box
            Vector2 localPos;
            // Converts the screen point into the local space of the listener's parent.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_inputListener.parent as RectTransform, screenPoint, _renderModeOverlay ? null : _uiCamera, out localPos);
            _inputListener.localPosition = localPos;

            bool isOverlap = _initialRect.Overlaps(RectTransformToScreenSpace(_inputListener));
            // On overlap the popup moves down by 1.5 times its own height plus the listener's
            // height. Example: start y 0, popup height 100 and listener height 80 give y = -230.
            _popupRect.anchoredPosition = isOverlap ? new Vector2(_startPos.x, _startPos.y - _popupRect.sizeDelta.y * 1.5f - _inputListener.sizeDelta.y) : _startPos;
            RectTransform circleTransform = (RectTransform) _popupCircle.transform;

            Vector2 popupPos = RectTransformUtility.WorldToScreenPoint(_renderModeOverlay ? null : _uiCamera,
                    circleTransform.position);

            Vector2 listenerPos = RectTransformUtility.WorldToScreenPoint(_renderModeOverlay ? null : _uiCamera,
                _inputListener.position);

            RectTransform target = listenerPos.x >= popupPos.x
                ? _leftWaveTarget
                : _rightWaveTarget;

            //connect with line
            float scale = Mathf.Approximately(_unit.Scale, 0f) ? 1f : _unit.Scale;

            // The line start is the listener position plus the chosen wave anchor's offset,
            // multiplied by the unit scale because the listener itself is scaled. The line end is
            // the popup circle expressed in the popup's anchored frame.
            _lineRenderer.Points[0] = _inputListener.anchoredPosition +
                                      target.localPosition.ToVector2() * scale;

            _lineRenderer.Points[1] = _popupRect.anchoredPosition +
                                      circleTransform.localPosition.ToVector2();

            // Points is changed in place, so the graphic has to be marked dirty or the line is not
            // rebuilt.
            _lineRenderer.SetVerticesDirty();

            //draw Blockers
            float offsetX = _inputListener.sizeDelta.x / 2;
            // Half sizes of the listener, which give the gap each blocker leaves around it.
            float offsetY = _inputListener.sizeDelta.y / 2;

            var bounds = (_inputListener.parent as RectTransform).rect;
            // Turns the listener's centre-relative anchored position into a distance from the
            // parent's bottom-left corner. This holds when the listener is anchored at the
            // parent's centre.
            var bordersOffset = _inputListener.anchoredPosition + new Vector2(bounds.width / 2, bounds.height / 2);

            // Example: parent 1000x600, listener at (100,-50) with size 200x100 gives
            // bordersOffset (600,250). The blockers are then left 500 wide, right 300 wide, top
            // 300 high and bottom 200 high, so with the box they fill the parent exactly.
            _blockerLeft.SetWidth(bordersOffset.x - offsetX);
            _blockerRight.SetWidth(bounds.width - bordersOffset.x - offsetX);
            _blockerTop.SetHeight(bounds.height - bordersOffset.y - offsetY);
            _blockerBottom.SetHeight(bordersOffset.y - offsetY);
        }

        /// <summary>
        /// Handles only the Click trigger. The click event is sent even when ProcessStory then
        /// ignores the touch because the reaction time has not been reached.
        /// </summary>
        public void OnTouch()
        {
            if (_info.TriggerType != StoryController.TriggerTypeE.Click)
            {
                return;
            }

            CommandsStreams.Main.OnNext(
                "StoryController.EventClickUnitWithId",
                _unit.Identifier
            );

            ProcessStory();
        }

        /// <summary>
        /// Ignores the trigger while a close is already scheduled or before _reactionStartTime.
        /// Otherwise it builds an action for GameTime + Duration and hands it to the scheduler
        /// through a command.
        /// </summary>
        private void ProcessStory()
        {
            if (_action != null || GameTime.Time < _reactionStartTime)
            {
                return;
            }

            _action = ScheduledActionFactory.CreateActionAtTime(
                () =>
                {
                    CommandsStreams.Main.OnNext<ScreenType>("UIManager.closeScreen",
                        ScreenType.TutorialHighlightUnitWrapper);
                    CommandsStreams.Main.OnNext("StoryController.EventStoryProgress", string.Empty);
                },
                GameTime.Time + _info.Duration
            );

            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _action);
        }

        /// <summary>
        /// Handles only the Collider trigger, and only on an active object because it starts a
        /// coroutine.
        /// </summary>
        private void OnTargetRayChanged(Ray ray)
        {
            if (_info.TriggerType != StoryController.TriggerTypeE.Collider)
            {
                return;
            }

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateTargetState(ray));
            }
        }

        /// <summary>
        /// Needs both a main camera and a player unit, and waits for the end of the frame before
        /// measuring. Despite its name, dot holds the angle in degrees between the aim ray and the
        /// direction from the fire bone to the target. Example: 10 against a limit of 15 triggers
        /// ProcessStory, and 20 does not.
        /// </summary>
        private IEnumerator UpdateTargetState(Ray ray)
        {
            var camera = Camera.main;
            var playerUnit = Unit.GetPlayerUnit();

            if (camera != null && playerUnit != null)
            {
                yield return new WaitForEndOfFrame();

                float ratio = _storage.Settings.MaxTargetTutorialAngle;

                Vector3 targetPos = (_unit.Target != null ? _unit.Target : transform).position;
                Vector3 firePos = playerUnit.GetFireBonePosition();
                Vector3 playerToTargetDirection = (targetPos - firePos).normalized;
                float dot = Vector3.Angle(ray.direction, playerToTargetDirection);

                if (dot <= ratio)
                {
                    ProcessStory();
                }
            }
        }

        /// <summary>
        /// Looks only at the first touch. It returns true on the frame that touch ends inside the
        /// listener after having begun there. A touch outside the listener returns false without
        /// clearing _firstPressPos.
        /// </summary>
        private bool DetectTouchInListener()
        {
            RectTransform inputListener = _inputListener;

            if (Input.touches.Length > 0)
            {
                var touch = Input.GetTouch(0);
                var isInside = RectTransformUtility.RectangleContainsScreenPoint(
                    inputListener,
                    touch.position, _renderModeOverlay ? null : _uiCamera
                );

                if (!isInside)
                {
                    return false;
                }

                if (touch.phase == TouchPhase.Began)
                {
                    _firstPressPos = new Vector2(touch.position.x, touch.position.y);
                }

                if (touch.phase == TouchPhase.Ended && _firstPressPos != Vector2.zero)
                {
                    _firstPressPos = Vector2.zero;
                    return true;
                }
            }


            return false;
        }
    }
}
