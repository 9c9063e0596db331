/*
 * Turns touches on a UI strip into left or right movement for the local player unit and draws a
 * knob that follows the finger. Pointer handlers record the touch and set an activated flag;
 * Update reads that state each frame, picks a direction by which half of the strip the finger is
 * on, and passes it to a PlayerMovementController. That controller exists only after the
 * "Unit.CreatePlayerUnit" event arrives, so until then Update does nothing. The strip's horizontal
 * offset is chosen by the player's first release, saved in PlayerPrefs and restored in Awake,
 * shifting a list of other UI elements by the same amount. Other message-stream events show or
 * hide the strip, report whether it is held, and block movement or reset the knob.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using Network.Client.Movement;
using ServerData;
using UnityEngine;
using UnityEngine.EventSystems;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
	public partial class MovementStickController : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Resting local position of the knob, restored by ResetStickPosition.
		/// </summary>
		private Vector3 _stickPosition;

		public const string EVENT_GET_ACTIVATED = "MovementStickController.EventGetActivated";
		public const string PREFS_STICK_DELTA = "MovementStickController.PrefStickDelta";
		public const string EVENT_SET_VISIBLE = "MovementStickController.EventSetVisible";
		public const string EVENT_MOVE = "MovementStickController.Move";

		[SerializeField] private RectTransform _stick;
		[SerializeField] private float _defaultStickAlpha = 0.5f;
		[SerializeField] private List<RectTransform> _objectsForMoveWithStick;
		private Camera _uiCamera;
		/// <summary>
		/// Half the spare width between the knob and its parent, used as the knob's travel limit on
		/// each side of centre.
		/// </summary>
		private float _delta;
		private float _width;
		private Vector2 _dragPosition;
		private bool _hasDrag;

		private PlayerMovementController _movementController;
		private MoveData.Direction _direction;
		private CompositeDisposable _subscriptions;
		private Storage _storage;
		private bool _activated;

		private RectTransform _rect;
		private float _defaultPositionX;

		private bool _isStickVisible;
		private Vector2 _startDragPosition;

		private Canvas _canvas;
		private Unit _unit;

		public void Awake()
		{
			_stickPosition = _stick.localPosition;
			// For example, a 200-wide parent and a 60-wide knob give a travel of 70 each way.
			_delta = ((_stick.parent as RectTransform).rect.width - _stick.rect.width) * 0.5f;
			_width = (transform as RectTransform).rect.width;
			gameObject.SetAlpha(_defaultStickAlpha);

			_storage = Storage.GetStorage();
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<bool, int>("PlayerController.fireButtonLocal", OnFireButtonLocal),
				CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
				CommandsStreams.Main.Subscribe<System.Action<bool>>(EVENT_GET_ACTIVATED, OnEventGetActivated),
				CommandsStreams.Main.Subscribe<bool>(EVENT_SET_VISIBLE, OnEventSetVisible),
				CommandsStreams.Main.Subscribe<MoveData.Direction>(EVENT_MOVE, OnMove),
				CommandsStreams.Main.Subscribe<Unit>("Unit.CreatePlayerUnit", OnCreatePlayerUnit),
				CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged),
			};

			_rect = (RectTransform) transform;
			_defaultPositionX = _rect.anchoredPosition.x;

			// A saved offset means the strip was placed in an earlier session, so it is shown at
			// once. Without one it stays hidden until the first release places it.
			if (PlayerPrefs.HasKey(PREFS_STICK_DELTA))
			{
				float prefsPositionX = PlayerPrefs.GetFloat(PREFS_STICK_DELTA);
				var newPositionX = _defaultPositionX + prefsPositionX;
				var maxPositionX = _defaultPositionX + Utils.GetPixels(_storage.FightSettings.MaxStickOffset);
				// The saved offset is clamped to the range from the default X to the default X
				// plus MaxStickOffset in pixels. For a default of 100 and a 300-pixel maximum, a
				// saved 500 gives 400.
				var positionX = Mathf.Max(_defaultPositionX, Mathf.Min(maxPositionX, newPositionX));

				_rect.anchoredPosition = _rect.anchoredPosition.ChangeX(positionX);
				_isStickVisible = true;
				foreach (var movedRect in _objectsForMoveWithStick)
				{
					movedRect.anchoredPosition = movedRect.anchoredPosition.ChangeX(movedRect.anchoredPosition.x + prefsPositionX);
				}
				gameObject.SetVisible(true, true);
			}
			else
			{
				gameObject.SetVisible(false, false);
				_isStickVisible = false;
			}
		}

		public static void SetVisible(bool visible)
		{
			CommandsStreams.Main.OnNext(EVENT_SET_VISIBLE, visible);
		}

		private void OnEventSetVisible(bool visible)
		{
			gameObject.SetVisible(visible, true);
		}

		/// <summary>
		/// Moves the player from outside the stick. This needs the movement controller, which
		/// exists only after a player unit is created.
		/// </summary>
		private void OnMove(MoveData.Direction direction)
		{
			_movementController.Apply(direction, Time.deltaTime);
		}

		private void OnEventGetActivated(System.Action<bool> callback)
		{
			callback(_activated);
		}

		private void OnCreatePlayerUnit(Unit unit)
		{
			_unit = unit;
			if (_movementController == null && unit != null)
			{
				_movementController = new PlayerMovementController(unit);
			}
		}

		/// <summary>
		/// The EVENT_GET_ACTIVATED handler passes _activated to the callback it is given, so this
		/// reports whether the stick is being held.
		/// </summary>
		public static bool IsActivated()
		{
			return Utils.GetFromStream<bool>(EVENT_GET_ACTIVATED, null);
		}

		/// <summary>
		/// Movement is blocked while an active consumable is of any type other than Grenade,
		/// Launcher or Stasis.
		/// </summary>
		private void OnConsumableChanged(ConsumableData data)
		{
			if (_movementController == null)
			{
				return;
			}
			var isConsumableSniper = data.Type.IsOneOf(ConsumableType.Grenade, ConsumableType.Launcher, ConsumableType.Stasis);
			_movementController.BlockByConsumable(!isConsumableSniper && data.IsActive);
		}

		/// <summary>
		/// With a sniper rifle equipped, any local fire event releases the stick and recentres the
		/// knob, so the player stops moving.
		/// </summary>
		private void OnFireButtonLocal(bool value, int weaponIndex)
		{
			if (_unit.CurrentWeapon.Type == WeaponKinds.sniper_rifle)
			{
				_activated = false;
				ResetStickPosition();
			}
		}

		private void OnAmmoCountChanged(AmmoCountData data)
		{
			if (data.WeaponIndex == 1 && data.Ammo == 0)
			{
				gameObject.GetComponentAlways<CanvasGroup>().blocksRaycasts = true;
			}
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _movementController);
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// The canvas camera is needed to convert screen points to local points. If there is no
		/// parent canvas it stays null.
		/// </summary>
		public void Start()
		{
			_canvas = GetComponentInParent<Canvas>();
			if (_canvas != null)
			{
				_uiCamera = _canvas.worldCamera;
			}
		}

		/// <summary>
		/// The start point is kept so that the first release can work out where to place a hidden
		/// strip.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			_dragPosition = eventData.position;
			_startDragPosition = eventData.position;
			if (_isStickVisible)
			{
				gameObject.SetAlpha(1.0f);
			}
			_activated = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			_dragPosition = eventData.position;
		}

		/// <summary>
		/// While the sniper is aiming, the release is ignored. The stick stays activated and keeps
		/// full alpha.
		/// </summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			if (_unit.IsSniperAiming)
			{
				return;
			}

			if (!_isStickVisible)
			{
				// Converts screen pixels into canvas units. For example, a 1280-wide canvas on a
				// 2560-pixel screen gives 0.5.
				var scaleFactor = (_canvas.transform as RectTransform).sizeDelta.x / Screen.width;
				
				var screenPosition = eventData.position * scaleFactor;
				var startScreenPosition = _startDragPosition * scaleFactor;
				// Only a tenth of the drag is added to the start point, so the placement follows
				// where the touch began.
				var delta = (screenPosition - startScreenPosition) * .1f;
				var touchPosition = startScreenPosition + delta;

				var maxPositionX = _defaultPositionX + Utils.GetPixels(_storage.FightSettings.MaxStickOffset);
				// The strip's left edge is put half its own width left of the touch and then
				// clamped into the allowed range. The resulting offset is saved so that Awake can
				// restore it.
				var positionX = Mathf.Max(_defaultPositionX,
					Mathf.Min(maxPositionX, touchPosition.x - (transform as RectTransform).sizeDelta.x / 2.0f));
				var prefsPositionX = positionX - _defaultPositionX;
				PlayerPrefs.SetFloat(PREFS_STICK_DELTA, prefsPositionX);
				_rect.anchoredPosition = _rect.anchoredPosition.ChangeX(positionX);
				_isStickVisible = true;

				foreach (var movedRect in _objectsForMoveWithStick)
				{
					movedRect.anchoredPosition = movedRect.anchoredPosition.ChangeX(movedRect.anchoredPosition.x + prefsPositionX);
				}
			}
			gameObject.SetAlpha(_defaultStickAlpha);
			_dragPosition = eventData.position;
			ResetStickPosition();
			_activated = false;
		}

		private MoveData.Direction GetDirection()
		{
			if (!_activated)
			{
				return MoveData.Direction.None;
			}

			Vector2 localPosition;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, _dragPosition, _uiCamera,
				out localPosition))
			{
				// The local X is compared with half the strip's width. At or below it the
				// direction is Left, and above it Right.
				return localPosition.x > _width / 2.0f ? MoveData.Direction.Right : MoveData.Direction.Left;
			}

			return MoveData.Direction.None;
		}

		private void Update()
		{
			if (_movementController == null)
			{
				return;
			}

			if (_activated)
			{
				UpdateStickPosition();
			}

			var direction = GetDirection();

			// Apply is also called on the first frame after a direction turns None, so the
			// controller gets one stop call. It is then skipped while the stick stays idle.
			if (_direction != MoveData.Direction.None || direction != MoveData.Direction.None)
			{
				_movementController.Apply(direction, Time.deltaTime);
			}

			_direction = direction;
			_movementController.Update();
		}

		private void UpdateStickPosition()
		{
			Vector2 localPosition;
			RectTransform rectTransform = _stick.parent as RectTransform;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, _dragPosition, _uiCamera,
				out localPosition))
			{
				var localStickPosition = _stick.localPosition;
				// Only X follows the finger, clamped to ±_delta, so the knob stays inside its
				// parent.
				localStickPosition.x = Mathf.Clamp(localPosition.x, -_delta, _delta);
				_stick.localPosition = localStickPosition;
			}
		}

		private void ResetStickPosition()
		{
			_stick.localPosition = _stickPosition;
		}
	}
}
