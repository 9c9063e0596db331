/*
 * Shows an aiming indicator parented to a unit and keeps its pose, shader angle and target
 * highlights current each frame. It has three modes, chosen by flags: melee (a fixed pose), weapon
 * (follows the fire bone, with scatter as the cone angle) and psi (follows the target ray, with
 * eased pitch and highlighted targets). Create instantiates and initialises the cone. SetAiming or
 * ShowPsiAiming then set the mode flags that LateUpdate reads. Units highlighted in psi mode are
 * kept in a list that is diffed on each callback and cleared when the object is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.Time;
using static ServerData.Item;
using UnityEngine;

namespace GamePlay.Aiming
{
    public partial class AimingCone : MonoBehaviour
    {
        /// <summary>
        /// World position used only in melee mode; set when melee aiming starts and overwritten by
        /// the position overload of SetAiming.
        /// </summary>
        private Vector3 _position;

        #region settings
        /// <summary>
        /// Subtracted from the psi length when scaling the cone, e.g. length 10 with 1 here gives a
        /// Z scale of 9.
        /// </summary>
        [SerializeField]
        private float _invisibleDistance = 1f;
        [SerializeField]
        private Transform _scaledTransform;
        /// <summary>
        /// Maximum pitch change per unit of GameTime.DeltaTime in psi mode.
        /// </summary>
        [SerializeField]
        private float _angleVelocity = 5;
        [SerializeField]
        private MeshRenderer _renderer;
        #endregion

        #region references
        private Unit _unit;
        private RimLightSettings _unitsHighlight;
        #endregion

        #region private fields
        private float _pitch;
        /// <summary>
        /// True only on the frame the cone switches from hidden to shown, so the first psi update
        /// snaps the pitch instead of easing from a stale value.
        /// </summary>
        private bool _initialState;
        private Quaternion _rotation;
        private Camera _camera;
        /// <summary>
        /// Set only for ball psi; it cuts the highlighted targets down to the single unit closest
        /// to this unit.
        /// </summary>
        private bool _highlightingOnlyFirstTarget;
        private bool _isMeleeAiming;
        private bool _isWeaponAiming;
        private float _length;
        private bool _isBallAiming;
        private float _lastPsiAimingWidth;
        /// <summary>
        /// Units highlighted by the last callback; the next list is diffed against it so unchanged
        /// units are not re-highlighted.
        /// </summary>
        private List<Unit> _previousHighlightedUnits = new List<Unit>();
        #endregion

        private Camera MainCamera 
        {
            get { return _camera ?? (_camera = Camera.main);}
        }
        public float LastPsiAimingWidth { get { return _lastPsiAimingWidth; } }

        /// <summary>
        /// Returns null without a prefab; otherwise the instance is parented to the unit and
        /// initialised before it is returned.
        /// </summary>
        public static AimingCone Create (Unit unit, GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            var go = Instantiate(prefab, unit.transform);
            var cone = go.GetComponent<AimingCone>();
            cone.Init(unit);
            return cone;
        }

        /// <summary>
        /// Zeroing the local transform makes the cone start at the unit's origin before any mode
        /// positions it.
        /// </summary>
        private void Init(Unit unit)
        {
            _unit = unit;
            _length = _unit.CurrentWeapon.GetMaxDistance();
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            _unitsHighlight = unit.HighlightController.AimingHighlightSettings;
        }

        /// <summary>
        /// Aiming is suppressed while the unit has a last consumable. Passing both damage-zone
        /// values as non-zero selects melee, e.g. SetAiming(true, 90, 1) freezes the cone at the
        /// unit's current pose with a 90 degree angle. Passing zeros selects weapon mode.
        /// </summary>
        public void SetAiming(bool value, float damageZoneAngle = 0, float damageZoneAdditionalLength = 0)
        {
            var isConsumable = _unit.LastConsumable != ConsumableType.None;
            var _isAiming = value && !isConsumable;
            _initialState = _isAiming && !gameObject.activeSelf;
            
            gameObject.SetActive(_isAiming);
            if (!_isAiming)
            {
                return;
            }

            if (damageZoneAngle != 0 && damageZoneAdditionalLength != 0)
            {
                _isMeleeAiming = true;
                _position = _unit.transform.position;
                _rotation = _unit.transform.rotation;
                SetAngle(damageZoneAngle);
            }
            else
            {
                // Without weapons or a scaled transform, the object stays active but the mode
                // flags are left as they were.
                if (_unit.Weapons.Count <= 0 || _scaledTransform == null)
                {
                    return;
                }

                _isMeleeAiming = false;
                _isWeaponAiming = true;
                UpdateScatter();
            }
        }

        /// <summary>
        /// Example: a dynamic scatter of 4 with a movement modifier of 1.5 while running sends 6 to
        /// the shader; when not running, 4 is sent.
        /// </summary>
        private void UpdateScatter()
        {
            var scatter = _unit.CurrentWeapon.DynamicScatter.GetValue();
            if (_unit.IsRunning())
            {
                scatter *= _unit.CurrentWeapon.MovementAccuracyModifier;
            }
            SetAngle(scatter);
        }

        /// <summary>
        /// Unity's Renderer.material returns this renderer's own material instance, so the angle
        /// does not leak into other renderers that share the asset.
        /// </summary>
        private void SetAngle(float angle)
        {
            if(_renderer != null && _renderer.material.HasProperty("_Angle"))
            {
                _renderer.material.SetFloat("_Angle", angle); 
            }
        }

        /// <summary>
        /// The base overload runs first, so its melee branch stores the unit's pose before it is
        /// replaced here. Target is used as a look direction, and only its yaw is kept. These
        /// values are read only in melee mode.
        /// </summary>
        public void SetAiming (Vector3 position, Vector3 target, float damageZoneAngle = 0, float damageZoneAdditionalLength = 0)
        {
            SetAiming(true, damageZoneAngle, damageZoneAdditionalLength);
            _position = position;
            _rotation = Quaternion.LookRotation(target);
            _rotation = Quaternion.Euler(0, _rotation.eulerAngles.y, 0);
        }

        /// <summary>
        /// Clears the melee and weapon flags so LateUpdate takes the psi branch. Width is the ball
        /// diameter (radius 1.5 gives 3), the ray radius, or 1 otherwise. A child PsiAimingCone
        /// receives the width itself, and the X scale stays 1.
        /// </summary>
        public void ShowPsiAiming(Psi psi)
        {
            if (psi.PropertiesIsBall())
            {
                _highlightingOnlyFirstTarget = true;
            }
            _initialState = !gameObject.activeSelf;
            gameObject.SetActive(true);
            _isMeleeAiming = false;
            _isWeaponAiming = false;

            var aimingConeLength = psi.Storage.PsiSettings.AmingConeLenght;
            var width = 1f;

            if (psi.PropertiesIsBall())
            {
                width = 2 * psi.PropertiesAsBall().BallRadius;
                _isBallAiming = true;
            }
            else if (psi.PropertiesIsRay())
            {
                width *= psi.PropertiesAsRay().Radius;
            }

            _lastPsiAimingWidth = width;

            if (_scaledTransform != null)
            {
                var cone = GetComponentInChildren<PsiAimingCone>();
                if (cone != null)
                {
                    _scaledTransform.localScale = new Vector3(1, 1, aimingConeLength - _invisibleDistance);
                    cone.Init(width);
                }
                else
                {
                    _scaledTransform.localScale = new Vector3(width, 1, aimingConeLength - _invisibleDistance);                    
                }
            }

            // Psi targets use the grenade highlight style until HidePsiAiming switches back.
            _unitsHighlight = _unit.HighlightController.GrenadeHighlightSettings;
        }

        /// <summary>
        /// Deactivating the object triggers OnDisable, which removes the current highlights.
        /// </summary>
        public void HidePsiAiming()
        {
            _isBallAiming = false;
            _highlightingOnlyFirstTarget = false;
            gameObject.SetActive(false);
            _unitsHighlight = _unit.HighlightController.AimingHighlightSettings;
        }

        private Vector3 GetPosition()
        {
            var position = _unit.GetFireBonePosition();

            return position;
        }

        /// <summary>
        /// Melee takes priority over weapon. When neither flag is set, the psi path runs.
        /// </summary>
        public void LateUpdate()
        {
            if (_isMeleeAiming)
            {
                transform.position = _position;
                transform.rotation = _rotation;
            }
            else if (_isWeaponAiming)
            {
                UpdateWeaponCone();
            }
            else
            {
                UpdatePsiCone();
                UpdatePsiHighlights();
            }
        }

        /// <summary>
        /// The ball and ray cases ask the command stream for targets under different event names. A
        /// null list is ignored and leaves the existing highlights in place.
        /// </summary>
        private void UpdatePsiHighlights()
        {
            var event_name = _isBallAiming ? "TargetManager.EventGetRayUnitsForPsiBall" : "TargetManager.EventGetRayUnits";
            CommandsStreams.Main.OnNext(event_name, (System.Action<List<Unit>>)delegate(List<Unit> list)
            {
                if (list == null)
                {
                    return;
                }

                if (_highlightingOnlyFirstTarget && list.Count > 1)
                {
                    var unit = list.FindMin(t => Vector3.Distance(_unit.transform.position, t.transform.position));
                    
                    list = new List<Unit> { unit };
                }
                HighlightUnits(list);
            });
        }

        /// <summary>
        /// An empty list clears every previous highlight. Otherwise units that dropped out lose
        /// their highlight, and new units are highlighted only if they are not already highlighted.
        /// The list reference is kept for the next diff.
        /// </summary>
        private void HighlightUnits(List<Unit> units)
        {
            if (units.Count == 0 && _previousHighlightedUnits.Count > 0)
            {
                foreach (var unit in _previousHighlightedUnits)
                {
                    unit.HighlightController.RemoveHighlight();
                }               
                _previousHighlightedUnits.Clear();
                return;
            }

            var toBeRemoved = _previousHighlightedUnits.Except(units);
            foreach (var unit in toBeRemoved)
            {
                unit.HighlightController.RemoveHighlight();
            }

            foreach (var unit in units)
            {
                if (!unit.HighlightController.IsHighlighted)
                {
                    unit.HighlightController.AddHighlight(_unitsHighlight);
                }
            }

            _previousHighlightedUnits = units;
        }

        /// <summary>
        /// The cone sits at the fire bone's height projected onto the unit's ground level, with its
        /// local Z zeroed. It ends up with the unit's rotation. Scatter is refreshed each frame so
        /// that starting or stopping running changes the angle.
        /// </summary>
        private void UpdateWeaponCone()
        {
            if (_unit == null)
            {
                return;
            }

            transform.position = GetPosition().ChangeY(_unit.transform.position.y);
            transform.localPosition = transform.localPosition.ChangeZ(0);
            transform.LookAt(transform.position + _unit.TargetRay.direction);
            transform.rotation = _unit.transform.rotation;
            UpdateScatter();
        }
            
        /// <summary>
        /// Aims along the target ray, with yaw replaced by the unit's yaw.
        /// </summary>
        private void UpdatePsiCone()
        {
            if (_unit == null)
            {
                return;
            }

            transform.position = GetPosition();
            transform.LookAt(transform.position + _unit.TargetRay.direction);
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.ChangeY(_unit.transform.rotation.eulerAngles.y));

            var angles = transform.rotation.eulerAngles;
            
            // Maps Euler pitch from 0..360 to -180..180, e.g. 350 becomes -10, so easing passes
            // through 0 instead of going the long way round.
            if(angles.x > 180)
            {
                angles.x -= 360;
            }

            if(_initialState)
            {
                _pitch = angles.x;
                _initialState = false;
            }
            else
            {
                // Example: a velocity of 5 and a delta of 0.02 move the pitch at most 0.1 toward
                // the target per frame.
                var delta = _angleVelocity * GameTime.DeltaTime;
                _pitch = Mathf.MoveTowards(_pitch, angles.x, delta);
            }           
            transform.rotation = Quaternion.Euler(angles.ChangeX(_pitch));

            // The vector from the cone to this point is the cone-to-camera direction with its
            // component along forward removed. Rolling up onto it turns the cone's face toward the
            // camera.
            var nearest = MainCamera.transform.position + Vector3.Project(transform.position - MainCamera.transform.position, transform.forward);
            var angle = Vector3.SignedAngle(transform.up, nearest - transform.position, transform.forward);
            transform.Rotate(Vector3.forward * angle);
        }

        /// <summary>
        /// Runs in the editor and fills in the renderer from the children when it is not assigned.
        /// </summary>
        private void OnValidate()
        {
            if(_renderer == null)
            {
                _renderer = GetComponentInChildren<MeshRenderer>();
            }
        }

        private void OnDisable()
        {
            foreach (var unit in _previousHighlightedUnits)
            {
                unit.HighlightController.RemoveHighlight();
            }               
            _previousHighlightedUnits.Clear();
        }
    }
}
