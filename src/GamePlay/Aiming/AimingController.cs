/*
 * Drives a unit's aiming bones (root, extra bones, slots and an optional chest) toward an aim
 * rotation and publishes that rotation to the unit's state. SetRotation or SetClientRotation store
 * the target and push it to the bones. LateUpdate reapplies the bones after the animator has posed
 * the unit, and Update writes the stored rotation and the chest rotation into unit state. Init
 * must run first so the default rotations exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Aiming
{
	public class AimingController : MonoBehaviour {
		#region inspector
		[SerializeField]
		private AimingBone _root;
		[SerializeField]
		private List<AimingBone> _bones = new List<AimingBone>();
		[SerializeField]
		private List<AimingBone> _slots = new List<AimingBone>();
		[SerializeField]
		private AimingBone _chest;
		[SerializeField]
		private bool _useBaseRotation;
		#endregion

		private Animator _animator;
		
		private Quaternion _rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
	    /// <summary>
	    /// Union of the internal root's constraints and every bone's constraints.
	    /// </summary>
	    private RotationConstraints _rotationConstraints;
	    private bool _needUpdateRotation;

	    private Unit _unit;

	    public bool UseBaseRotation
		{
			get {return _useBaseRotation;}
		}

	    public Quaternion LastRotation
		{
			get {return _rotation;}
		}

		public bool NeedUpdateChest
		{
			get
			{
				return GetUnit().State.UpdateChestState.Value;
			}

			set
			{
				GetUnit().State.UpdateChestState.UpdateValue(value, false);
			}
		}

	    /// <summary>
	    /// Without an assigned root, the given transform becomes the root; leanLock limits it to
	    /// yaw. Constraints are combined with a bitwise OR, and the root contributes only when it
	    /// is internal.
	    /// </summary>
	    public void Init(Transform root, bool leanLock)
		{
	        if (_root == null || _root.Bone == null)
	        {
	            var constraints = leanLock ? RotationConstraints.RotateY : RotationConstraints.RotateXY;
	            _root = new AimingBone(root, constraints);
	        }
			_root.InitDefaultRotation();

			if (IsInternalRoot())
			{
				_rotationConstraints = _root.Constraints;
			}

			foreach (var bone in _bones)
			{
	            _rotationConstraints |= bone.Constraints;
			}

			foreach (var slot in _slots)
			{
				slot.InitDefaultRotation();
			}
		}

		/// <summary>
		/// Fallback for the editor: the component's own transform becomes the root, restricted to
		/// yaw unless the unit has LeanLock off.
		/// </summary>
		void OnValidate()
		{
	        if(_root == null || _root.Bone == null)
	        {
	            var constraints = RotationConstraints.RotateY;
	            var unit = GetComponent<Unit>();
	            if(unit != null && !unit.LeanLock)
	            {
	                constraints = RotationConstraints.RotateXY;
	            }
	            _root = new AimingBone(transform, constraints);
	        }
	    }

	    /// <summary>
	    /// Unlike SetClientRotation, this always rotates the root, even when it is the component's
	    /// own transform.
	    /// </summary>
	    public void SetRotation(Quaternion rotation)
		{
			_root.SetRotation(rotation, true);

			foreach (var bone in _bones)
			{
				bone.SetRotation(rotation, false);
			}

			foreach (var slot in _slots)
			{
				slot.SetRotation(rotation, false);
			}

			_rotation = rotation;
		}

		/// <summary>
		/// On an active network client, the target ray of a non-player unit is rebuilt from its
		/// aiming bone. When the chest updates, the ray's yaw is offset by orientation times 90,
		/// e.g. orientation 1 adds 90 degrees.
		/// </summary>
		public void SetClientRotation(Quaternion rotation)
		{
			_rotation = rotation;
			if (IsInternalRoot())
			{
				_root.SetRotation(rotation, true);
			}

			foreach (var bone in _bones)
			{
				bone.SetRotation(rotation, false);
			}

			foreach (var slot in _slots)
			{
				slot.SetRotation(rotation, false);
			}

			var unit = GetUnit();
			if (NetworkClient.active && unit != null && !unit.IsPlayer)
			{
	            var position = unit.GetAimingBonePosition();
	            var direction = rotation * Vector3.forward;

	            if (NeedUpdateChest)
	            {
	                float yAngle = unit.GetAnimatorOrientation() * 90f;
	                direction = Quaternion.Euler(0, yAngle, 0) * direction;
	            }

	            unit.TargetRay = new Ray(position, direction);
	        }
	    }

		public void SetChestRotation(Quaternion chestRotation)
		{
			if(_chest.IsValid())
			{
				_chest.SetRotation(chestRotation, false);
			}
		}

	    /// <summary>
	    /// The root is internal when its bone is a different transform from this component's own.
	    /// </summary>
	    public bool IsInternalRoot()
		{
			return _root.Bone != transform;
		}

		public Quaternion GetRootRotation()
		{
			return _root.GetRotation();
		}

		void Update ()
		{
			if(HasSyncBones())
			{
				GetUnit().State.AimingRotation.UpdateValue(_rotation, false);
			}

			if (NeedUpdateChest && _chest.IsValid())
			{
				GetUnit().State.ChestRotation.UpdateValue(_chest.GetRotation(), false);
			}
		}

		/// <summary>
		/// Slots alone do not count as synced bones.
		/// </summary>
		public bool HasSyncBones()
		{
	        return IsInternalRoot() || _bones.Count > 0;
	    }

	    /// <summary>
	    /// Running after animation lets the bone rotations override the animator pose. It is
	    /// skipped when the animator is missing or disabled.
	    /// </summary>
	    void LateUpdate()
		{
			var unit = GetAnimator();
			if (unit != null && unit.enabled)
			{
				UpdateRotation();
			}
		}

		void UpdateRotation()
		{
			if(IsInternalRoot())
			{
				_root.UpdateRotation();
			}

			foreach (var bone in _bones)
			{
				bone.UpdateRotation();
			}

			foreach (var slot in _slots)
			{
				slot.UpdateRotation();
			}

			if (NeedUpdateChest && _chest.IsValid())
			{
				_chest.UpdateRotation();
			}
		}

		private Animator GetAnimator()
		{
			// Unity's bool conversion treats a destroyed component as false, so a destroyed
			// component is looked up again.
			return _animator ? _animator : _animator = GetComponent<Animator>();
		}

		private Unit GetUnit()
		{
			return _unit ? _unit : _unit = GetComponent<Unit>();
		}
	}
}
