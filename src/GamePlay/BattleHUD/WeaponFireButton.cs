/*
 * Drives one HUD weapon button, primary or second, from game events received over
 * CommandsStreams.Main. Awake subscribes every handler. The content-load event then picks the
 * button's weapon from the player unit, sets its sprites, animator mode and ammo text, and marks
 * the component initialized. Ammo and reload events change a radial fill image, and Update runs
 * the reload countdown. Sniper-aim, psi-aim and stun events switch animator triggers and the image
 * state, and a click either fires the sniper rifle or asks to change weapon.
 */
#define CoTrace
#define DebugMessages
#define InfoMessages
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Yarx;
using Network;
using ServerData;
using static ServerData.Item.Psi;
using ServerSide.Time;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
	#region Type Definitions

	public class WeaponFireButton : MonoBehaviour
	{
		public enum ModeE
		{
			Default,
			Sniper,
			CancelButton,
			PsiButton
		}

		[Serializable]
		public class PsiIcon
		{
			public GameObject GameObject;
			public PsiPropertiesE Type;
		}

		public enum TypeE
		{
			PrimaryWeapon,
			SecondWeapon
		}

		#region Sub-Components

		[SerializeField]
		private WeaponIcons _weaponIcons;
		[SerializeField]
		private Image _glowImage;
		[SerializeField]
		private Image _fillImage;
		[SerializeField]
		private Text _ammoText;

		[SerializeField]
		private TypeE _type;

		[SerializeField]
		private List<PsiIcon> _psiIcons;

		#endregion

		#region Other Linked Components

		private CompositeDisposable _subscriptions;

		private int _weaponIndex;
		private int _currentIndex;

		private string _ammoPhrase;

		private Storage _storage;

		private float _timer;
		private float _reloadtime;

		private DebuggableAnimator _animator;

		private WeaponView _weapon;

		#endregion

		private ModeE _defaultMode;

		/// <summary>
		/// Stored only in the animator's "ImageState" integer, with no backing field, so it works
		/// only after Awake has created _animator.
		/// </summary>
		public ModeE Mode {
			get { return (ModeE)_animator.GetInteger("ImageState"); }
			set { _animator.SetInteger("ImageState", (int)value); }
		}

		public const string EVENT_GET_RIFLE_RELOADING = "WeaponFireButton.EventGetRifleReloading";
		public const string EVENT_SET_ENABLED = "WeaponFireButton.EventSetEnabled";

		#region Script Lifecycle

		/// <summary>
		/// Disposing the subscriptions made in Awake ends every stream handler together with this
		/// object.
		/// </summary>
		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		#endregion

		#region Initialization and Layout

		private bool _initialized;

		private bool _isSniperReloading;
		private bool _isReloading;
		private bool _isSniperAim;

		private int _capacity;
		private int _ammo;

		private bool _hasSniperRifle;

		/// <summary>
		/// Hold events whose WeaponIndex equals _currentIndex until the next weapon change replays
		/// them.
		/// </summary>
		private AmmoCountData _lastAmmoData;
		private ReloadData _lastReloadData;

		private void Awake()
		{
			_storage = Storage.GetStorage();
			_ammoPhrase = GeneratorUtils.GetPhrase(_storage, "AmmunitionNumbers");

			_animator = new DebuggableAnimator(GetComponent<Animator>());

			_subscriptions = new CompositeDisposable();

			_subscriptions.Add(CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponChangeData>("Connector.weaponChange", OnChangeWeapon));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ReloadData>("Connector.startReload", OnStartReload));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ReloadedData>("Connector.stopReload", OnStopReload));

			_subscriptions.Add(CommandsStreams.Main.Subscribe<PsiPropertiesE>("PsiAimingConeController.EventStartPsiAiming", OnEventStartPsiAiming));
			_subscriptions.Add(CommandsStreams.Main.Subscribe("PsiAimingConeController.EventEndPsiAiming", OnEventEndPsiAiming));

			_subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_RIFLE_RELOADING, OnEventGetRifleReloading));

			_subscriptions.Add(CommandsStreams.Main.Subscribe<int, Unit>("Unit.EventStunStateChange", OnStunStateChange));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ENABLED, OnEventSetEnabled));
		}

		/// <summary>
		/// Turns off input and raycast blocking without hiding the button; the CanvasGroup must be
		/// on this GameObject.
		/// </summary>
		private void OnEventSetEnabled(bool value)
		{
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.interactable = value;
			canvasGroup.blocksRaycasts = value;
		}

		/// <summary>
		/// Any nonzero stun state on the player unit clears the cancel look set during sniper aim.
		/// </summary>
		private void OnStunStateChange(int state, Unit unit)
		{
			if (state != 0)
			{
				if (unit.IsPlayer)
				{
					_animator.SetBool("isCancel", false);
				}
			}
		}

		[UsedImplicitly]
		public void OnFireDown()
		{
		}

		[UsedImplicitly]
		public void OnFireUp()
		{
		}

		[UsedImplicitly]
		public void OnClick()
		{
			// A click with a sniper rifle sends a press and a release together as one shot; while
			// aiming, a click does nothing.
			if (_hasSniperRifle && !_isSniperAim)
			{
				CommandsStreams.Main.OnNext("PlayerController.fire", true, 1);
				CommandsStreams.Main.OnNext("PlayerController.fire", false, 1);
			}
			else if (!_isSniperAim)
			{
				CommandsStreams.Main.OnNext("PlayerController.ChangeWeapon");
			}
		}

		private void OnEventGetRifleReloading(Action<bool> callback)
		{
			if (_weapon.Type == WeaponKinds.submachine_gun)
			{
				callback(_isReloading);
			}
		}

		/// <summary>
		/// Returns true if any value gathered through Utils.GetListFromStream for this event is
		/// true; each button answers only when its weapon is a submachine_gun.
		/// </summary>
		public static bool IsRifleReloading()
		{
			var values = Utils.GetListFromStream<bool>(EVENT_GET_RIFLE_RELOADING);

			return values.Any(value => value);
		}

		private void OnChangeSniperAim(bool aim)
		{
			// Repeated equal aim states are ignored, so the animation triggers are not queued
			// twice.
			if (_isSniperAim == aim)
				return;

			_isSniperAim = aim;

			// The second button grows when aiming starts and the primary grows when it ends, so
			// they swap sizes; for example, the primary with aim false gets "Enlarge".
			string operation = _type == TypeE.SecondWeapon && aim || (_type == TypeE.PrimaryWeapon && !aim) ? "Enlarge" : "Decrease";
			string operationFinish = operation == "Enlarge" ? "Decrease" : "Enlarge";

			// Clearing the opposite trigger stops a pending one from firing after this one and
			// undoing it.
			_animator.ResetTrigger(operationFinish);
			_animator.SetTrigger(operation);

			if (_type != TypeE.SecondWeapon)
			{
				return;
			}

			// Only the second button becomes a cancel button; _defaultMode restores the Sniper or
			// Default look chosen on content load.
			Mode = aim ? ModeE.CancelButton : _defaultMode;
			_animator.SetBool("isCancel", _isSniperAim);
		}

		private void OnEventEndPsiAiming()
		{
			if (_type != TypeE.PrimaryWeapon)
			{
				return;
			}

			Mode = _defaultMode;
		}

		private void OnEventStartPsiAiming(PsiPropertiesE type)
		{
			if (_type != TypeE.PrimaryWeapon)
			{
				return;
			}

			// Exactly the icon whose type matches the started psi is shown; all others are hidden.
			foreach (PsiIcon psiIcon in _psiIcons)
			{
				psiIcon.GameObject.SetActive(psiIcon.Type == type);
			}

			Mode = ModeE.PsiButton;
		}

		private void OnStartReload(ReloadData data)
		{
			// An event for the index equal to _currentIndex is held in _lastReloadData and
			// replayed by OnChangeWeapon.
			if (data.WeaponIndex == _currentIndex)
			{
				_lastReloadData = data;
				return;
			}

			_timer = data.Time;
			_reloadtime = data.ReloadTime;

			_isReloading = true;

			// Fill shows reload progress; with Time 1.5 and ReloadTime 2 it is 1 - 0.75 = 0.25,
			// and Update raises it to 1.
			UpdateFillImage(1 - _timer / _reloadtime);
		}

		private void OnStopReload(ReloadedData data)
		{
		}

		private void OnChangeWeapon(WeaponChangeData data)
		{
			if (_hasSniperRifle)
			{
				return;
			}

			_currentIndex = data.WeaponIndex;
			
			Unit player = Unit.GetPlayerUnit();

			// Index 0 picks the player's last weapon and any other index picks the first.
			_weapon = _currentIndex == 0 ? player.Weapons.Last() : player.Weapons.First();

			WeaponIcons.WeaponIcon icon = _weaponIcons.Icons.FirstOrDefault(item => item.Type == _weapon.Type);

			bool sniper = _weapon.Type == WeaponKinds.sniper_rifle;

			if (icon != null && !sniper)
			{
				_glowImage.sprite = icon.Icon;
				_fillImage.sprite = icon.Fill;
				_fillImage.fillAmount = 1;
			}

			// Buffered data goes back through its own handler, which applies it only if its index
			// now differs from _currentIndex; the buffer is cleared either way.
			if (_lastAmmoData != null)
			{
				OnAmmoCountChanged(_lastAmmoData);
				_lastAmmoData = null;
			}

			if (_lastReloadData != null)
			{
				OnStartReload(_lastReloadData);
				_lastReloadData = null;
			}
		}

		private void OnAmmoCountChanged(AmmoCountData data)
		{
			if (data.WeaponIndex == _currentIndex)
			{
				_lastAmmoData = data;
				return;
			}

			_ammo = data.Ammo;
			_capacity = data.Capacity;

			// Zero capacity returns before the division and leaves reload state and fill
			// unchanged.
			if (_capacity == 0)
				return;

			_isReloading = false;

			// With 3 rounds of 10 the fill is 0.3; an ammo update also ends the reload countdown.
			UpdateFillImage((float)_ammo / _capacity);
		}

		/// <summary>
		/// Clamp01 keeps the fill between 0 and 1 even if the ratio falls outside it.
		/// </summary>
		private void UpdateFillImage(float value)
		{
			if (_fillImage != null)
			{
				_fillImage.fillAmount = Mathf.Clamp01(value);
			}
		}

		/// <summary>
		/// Writes the formatted phrase only when an ammo text exists, but always sets the fill
		/// ratio.
		/// </summary>
		private void UpdateAmmoText(int ammo, int capacity)
		{
			if (_ammoText != null)
			{
				_ammoText.text = Utils.F(_ammoPhrase, ammo, capacity);
			}

			_fillImage.fillAmount = (float)ammo / capacity;
		}

		private void OnContentLoad(AcceptData data)
		{
			Unit unit = Unit.GetPlayerUnit();

			// assigning weapon before type, because used in following event handlers
			_weapon = (_type == TypeE.PrimaryWeapon ? unit.Weapons.First() : unit.Weapons.Last());
			// Only the last weapon is checked, so a sniper rifle in that slot sets this flag for
			// both buttons and makes OnChangeWeapon return at once.
			_hasSniperRifle = unit.Weapons.Last().Type == WeaponKinds.sniper_rifle;

			WeaponIcons.WeaponIcon icon = _weaponIcons.Icons.FirstOrDefault(item => item.Type == _weapon.Type);

			bool sniper = _weapon.Type == WeaponKinds.sniper_rifle;

			if (icon != null && !sniper)
			{
				_glowImage.sprite = icon.Icon;
				_fillImage.sprite = icon.Fill;
				_fillImage.fillAmount = 1;
			}

			// Saved as _defaultMode so the aim and psi handlers can return to it.
			Mode = (sniper ? ModeE.Sniper : ModeE.Default);
			_defaultMode = Mode;

			_weaponIndex = _type == TypeE.PrimaryWeapon ? 0 : 1;

			_currentIndex = 0;
			
			// The player's entry is matched by unit Id; the button starts full at
			// capacity/capacity.
			AcceptData.Player me = data.Players.Find(item => item.Id == unit.Id);

			if (_type == TypeE.SecondWeapon)
			{
				UpdateAmmoText(me.SecondWeaponCapacity, me.SecondWeaponCapacity);

			    if (_ammoText != null)
                    _ammoText.gameObject.SetActive(me.SecondWeaponCapacity > 1);

				_ammo = me.SecondWeaponCapacity;
				_capacity = me.SecondWeaponCapacity;
			}
			else
			{
				UpdateAmmoText(me.FirstWeaponCapacity, me.FirstWeaponCapacity);
			}

			_initialized = true;
		}

		#endregion

		#region Game Logic

		private void Update()
		{
			if (!_initialized)
			{
				return;
			}

			// Counting runs only while reloading with time left; once _timer reaches zero Update
			// stops until a new reload starts.
			if (_timer <= 0 || !_isReloading)
			{
				return;
			}

			_timer -= GameTime.DeltaTime;

			// Clamping to zero makes the last fill exactly 1; with ReloadTime 2, a timer of 0.5
			// and a 0.6 step becomes 0 and not -0.1.
			if (_timer < 0)
			{
				_timer = 0;
			}

			UpdateFillImage(1 - _timer / _reloadtime);
		}

		#endregion
	}

	#endregion
}
