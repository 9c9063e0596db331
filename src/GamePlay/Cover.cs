/*
 * Splits the arc around part of a destructible into slots that units can take, and answers slot
 * queries over the CommandsStreams.Main bus. The static helpers broadcast a request, each live
 * Cover answers through the callback it receives, and the helper reads _cachedCover and
 * _cachedIndex right after OnNext returns, so only answers given during that call count and the
 * last one to answer wins. Slot locks arrive as local or network messages, and each instance
 * updates only its own _slots. Init needs the group's PlayerMovementManager and is retried when
 * one announces itself.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace GamePlay
{
	public class Cover : MonoBehaviour
	{
		/// <summary>
		/// Topic names shared by the subscriptions in Start and the static publishers below.
		/// </summary>
		private const string EVENT_GET_COVER              = "Cover.GetCover";
		private const string EVENT_GET_COVER_BY_ANGLE     = "Cover.GetCoverByAngle";
		private const string EVENT_GET_COVER_BY_ID        = "Cover.GetCoverById";
		private const string EVENT_LOCK_COVER             = "Cover.LockCover";
		private const string EVENT_UNLOCK_COVER           = "Cover.UnlockCover";

		[SerializeField]
		private ViewSide _side = default(ViewSide);

		[SerializeField]
		private int _count = 2;

		[SerializeField]
		private float _size = 1.2f;

		[SerializeField]
		private DestructablePart _part = null;

		public DestructablePart.PartIndex PartIndex
		{
			get { return _part.GetIndex(); }
		}

		public DestructablePart DestructiblePart
		{
			get { return _part; }
		}

		/// <summary>
		/// True marks a taken slot; the array stays null until Init succeeds.
		/// </summary>
		private bool[] _slots;
		private float _angle;
		private bool _initialized;
		private float _angleDelta;
		private Yarx.CompositeDisposable _subsciption;
		private Cover _leftCover;
		private Cover _rightCover;

		private void Start()
		{
			_subsciption = new Yarx.CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<PlayerMovementManager>("PlayerMovementManager.EventManagerInit", OnMovementManagerInit),
				CommandsStreams.Main.Subscribe<float, System.Action<Cover, int>>(EVENT_GET_COVER_BY_ANGLE, OnGetCoverByAngle),
                CommandsStreams.Main.Subscribe<System.Action<Cover>>(EVENT_GET_COVER, OnGetCover),
				CommandsStreams.Main.Subscribe<Cover, int>(EVENT_LOCK_COVER, OnLockCover),
				CommandsStreams.Main.Subscribe<Cover, int>(EVENT_UNLOCK_COVER, OnUnlockCover),
				CommandsStreams.Main.Subscribe<DestructablePart.PartIndex, System.Action<Cover>>(EVENT_GET_COVER_BY_ID, OnGetCoverById),
				CommandsStreams.Main.Subscribe<Network.LockCoverData>("LockCoverData.lockCoverMessage", OnLockMessageCover),
				CommandsStreams.Main.Subscribe<Network.UnlockCoverData>("UnlockCoverData.unlockCoverMessage", OnUnlockMessageCover)
			};

			Init();
		}

		/// <summary>
		/// Every subscribed cover hands itself to the lambda, which keeps only those whose part
		/// belongs to the group.
		/// </summary>
		public static List<Cover> GetAllCovers(Network.Groups group)
		{
			var covers = new List<Cover>();
			CommandsStreams.Main.OnNext<System.Action<Cover>>(EVENT_GET_COVER, (Cover cover) =>
			{
				if (cover.DestructiblePart != null && cover.DestructiblePart.Group == group)
				{
					covers.Add(cover);
				}
			});
			return covers;
		}

		private void OnGetCover(System.Action<Cover> returnCover)
		{
			returnCover(this);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subsciption);
		}

		private void OnMovementManagerInit(PlayerMovementManager manager)
		{
			Init();
		}

		private static Cover _cachedCover;
		private static int _cachedIndex;

		/// <summary>
		/// Locks the returned slot by broadcast; slotIndex means something only when the result is
		/// not null.
		/// </summary>
		public static Cover GetCover(float angle, out int slotIndex)
		{
			_cachedCover = null;
			CommandsStreams.Main.OnNext(EVENT_GET_COVER_BY_ANGLE, angle, (System.Action<Cover, int>) OnReceiveCover);
			var result = _cachedCover;
			slotIndex = _cachedIndex;
			if (_cachedCover != null)
			{
				LockCover(_cachedCover, _cachedIndex);
			}
			_cachedCover = null;
			return result;
		}

        public static void LockCover(Cover cover, int slotIndex)
		{
			CommandsStreams.Main.OnNext(EVENT_LOCK_COVER, cover, slotIndex);
		}

		public static Cover GetCoverById(DestructablePart.PartIndex partIndex)
		{
			_cachedCover = null;
			CommandsStreams.Main.OnNext(EVENT_GET_COVER_BY_ID, partIndex, (System.Action<Cover>) OnReceiveCoverById);
			var result = _cachedCover;
			_cachedCover = null;
			return result;
		}

		public static void UnlockCover(Cover cover, int slotIndex)
		{
            CommandsStreams.Main.OnNext(EVENT_UNLOCK_COVER, cover, slotIndex);
		}

		private static void OnReceiveCover(Cover cover, int index)
		{
			_cachedCover = cover;
			_cachedIndex = index;
		}

		private static void OnReceiveCoverById(Cover cover)
		{
			_cachedCover = cover;
		}

		private void Init()
		{
			if (_initialized)
			{
				return;
			}
			// Set before touching neighbours so that their Init calls back into this cover return
			// at once.
			_initialized = true;

			var destructible = transform.GetComponentInParent<Destructable>();
			var playerMovementManager = PlayerMovementManager.Get(destructible.Group);
			if (playerMovementManager == null)
			{
				// Cleared so the EventManagerInit handler can retry once a manager exists.
				_initialized = false;
				return;
			}

            _angle = playerMovementManager.GetAngleByPoint(transform.position);
			// The spacing defaults from _size and is then replaced by the distance to a neighbour,
			// with the right one winning: _angle 10, left at 6 and right at 13 give 4, then 3.
			_angleDelta = playerMovementManager.GetDeltaAngle(_size);

			var covers = destructible.GetComponentsInChildren<Cover>().ToList();
			_leftCover = covers.Find(item => item != this && item._side == ViewSide.Left);
			_rightCover = covers.Find(item => item != this && item._side == ViewSide.Right);
			
			if (_leftCover != null)
			{
				_leftCover.Init();
				_angleDelta = Mathf.Abs(_leftCover._angle - _angle);
			}
			if (_rightCover != null)
			{
				_rightCover.Init();
				_angleDelta = Mathf.Abs(_rightCover._angle - _angle);
			}
			
			_slots = new bool[_count];
		}

		/// <summary>
		/// Destroyed covers and angles outside the arc stay silent.
		/// </summary>
		private void OnGetCoverByAngle(float angle, System.Action<Cover, int> callback)
		{
			if (IsDestructed())
			{
				return;
			}
			var slot = GetSlot(angle);
			if (slot < 0)
			{
				return;
			}
			callback(this, slot);
		}

		public bool IsDestructed()
		{
			return _part != null && _part.State == DestructablePart.StateE.Destructed;
		}

		public float GetAngle(int slotIndex)
		{
			// The centre of slot i is min + _angleDelta * (i + 0.5) / _count; _angle 10,
			// _angleDelta 4 and _count 2 give 9 and 11.
			var halfAngleDelta = _angleDelta * 0.5f;
			var min = _angle - halfAngleDelta;
			return min + (halfAngleDelta + _angleDelta * slotIndex) / _count;
		}

		private void OnLockCover(Cover cover, int slotIndex)
		{
			if (cover != this)
			{
				return;
			}
			_slots[slotIndex] = true;
		}

		private void OnUnlockCover(Cover cover, int slotIndex)
		{
			if (cover != this)
			{
				return;
			}
			_slots[slotIndex] = false;
		}

		private void OnGetCoverById(DestructablePart.PartIndex partIndex, System.Action<Cover> callback)
		{
			if (PartIndex.IsSame(partIndex))
			{
				callback(this);
			}
		}

		private void OnLockMessageCover(Network.LockCoverData data)
		{
			SetLockState(data.PartIndex, data.SlotIndex, true);
		}

		private void OnUnlockMessageCover(Network.UnlockCoverData data)
		{
			SetLockState(data.PartIndex, data.SlotIndex, false);
		}

		/// <summary>
		/// Slot indices at or past the slot count are ignored.
		/// </summary>
		private void SetLockState(DestructablePart.PartIndex partIndex, int slotIndex, bool value)
		{
			if (!(PartIndex.IsSame(partIndex)))
			{
				return;
			}
			if (slotIndex >= _slots.Length)
			{
				return;
			}
			_slots[slotIndex] = value;
		}

		/// <summary>
		/// Returns the requested slot if it is free, else the lowest free one, else -1.
		/// </summary>
		public int GetFreeSlot(int slotIndex)
		{
			if (slotIndex < _slots.Length && !_slots[slotIndex])
			{
				return slotIndex;
			}
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (i != slotIndex && !_slots[i])
				{
					return i;
				}
			}
			return -1;
		}

		private int GetSlot(float angle)
		{
			var halfAngleDelta = _angleDelta * 0.5f;
			var min = _angle - halfAngleDelta;
			var max = _angle + halfAngleDelta;

			if (angle <= min || angle > max)
			{
				return -1;
			}

			// freeSlotIndex advances only past leading locked slots, so it ends at the first free
			// slot, or at _count (then -1) when all are locked. Example: two slots over 8..12,
			// slot 0 locked, angle 9: slot 1 covers (10,12] and misses, so 1 is returned.
			var freeSlotIndex = 0;
			for (int i = 0; i < _count; ++i)
			{
				if (_slots[i])
				{
					if (i == freeSlotIndex)
					{
						freeSlotIndex = i + 1;
					}
				}
				else
				{
					var angle1 = Mathf.Lerp(min, max, (float) i / _count);
					var angle2 = Mathf.Lerp(min, max, (float) (i + 1) / _count);

					if (angle > angle1 && angle <= angle2)
					{
						return i;
					}
				}
			}
			if (freeSlotIndex >= _count)
			{
				freeSlotIndex = -1;
			}
			return freeSlotIndex;
		}

		/// <summary>
		/// An orientation of 0 maps to 1.
		/// </summary>
		public float GetScale(int slotIndex)
		{
			return GetOrientation(slotIndex) < 0 ? -1 : 1;
		}

		/// <summary>
		/// Only end slots face outward. The last slot gives -1 when _side is Left or _leftCover is
		/// destroyed. Slot 0 gives 1 when _side has its default value or _rightCover is destroyed.
		/// Left wins if both hold, and every other case gives 0.
		/// </summary>
		public int GetOrientation(int slotIndex)
		{
			var canLeft  = slotIndex == _count - 1;
			var canRight = slotIndex == 0;
			var left  = canLeft  && (_side == ViewSide.Left  || _leftCover  != null && _leftCover.IsDestructed());
			var right = canRight && (_side == default(ViewSide) || _rightCover != null && _rightCover.IsDestructed());
			return left ? -1 : right ? 1 : 0;
		}
	}
}
