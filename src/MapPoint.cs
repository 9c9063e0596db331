/*
 * Models a navigation point on a map as a Unity component: it holds neighbor links, related
 * points, splines to other points and a set of slots that units take and release. Slots are built
 * in Awake from the serialized slot connections, or from the point's own transform when none
 * exist, and every slot query reads the runtime slot list. Points find each other by broadcasting
 * EVENT_GET_POINTS, and each enabled point answers by passing itself to the callback; the static
 * lookups collect results through that broadcast. Editor callbacks keep ids, names, slot
 * connections and Related links consistent and draw gizmos.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Bezier;
using Yarx;
using Yarx.Subjects;

public partial class MapPoint : MonoBehaviour
{
    public enum Floor
    {
        First,
        Second
    }

    /// <summary>
    /// Broadcast key that every enabled point subscribes to in OnEnable; a published callback is
    /// invoked once for each answering point.
    /// </summary>
    public const string EVENT_GET_POINTS = "MapPoint.getPoints";
	#region	public class SplinePair
	/// <summary>
	/// Links a point to the spline used to travel to it; GetSpline matches on Point.
	/// </summary>
	[System.Serializable]
	public class SplinePair
	{
		public MapPoint Point ;
		public BezierSpline Spline ;

		public SplinePair(MapPoint point, BezierSpline spline)
		{
			Point = point ;
			Spline = spline ;		
		}
	}
	#endregion
	#region	public class AllowedAction
	[System.Serializable]
	public class AllowedAction
	{
		public string ActionName ;
	}
	#endregion
	#region	public class SlotData
	/// <summary>
	/// Runtime state of one slot, created only by AddSlot; Index is its position in the owning
	/// point's slot list at the time it was added.
	/// </summary>
	public class SlotData
	{
		public MapPoint Point ;
		public Transform Transform ;
		public int Index ;
		public DestructablePart DestructablePart ;
        public bool IsLocked ;

        private bool _isFree = true;
        /// <summary>
        /// A locked slot reads as not free, but its own flag is kept, so unlocking restores the
        /// earlier free state.
        /// </summary>
        public bool IsFree
        {
            get { return _isFree && !IsLocked; }
            set { _isFree = value; }
        }

        public void FreeSlot()
        {
            Point.FreeSlot(this);
        }

        public int GetOrientation()
        {
            return Point.GetOrientation(this);
        }

		public override string ToString()
		{
			return "Slot { name : " + Point.name + ", index : " + Index + ", hash : " + GetHashCode() + " }"; 
		}
	}
	#endregion

	#region	public class SlotConnection
	/// <summary>
	/// Ties a slot transform, normally a direct child of the point, to an optional destructible
	/// part whose state affects slot choice.
	/// </summary>
	[System.Serializable]
	public class SlotConnection
	{
		public Transform Slot;
		public DestructablePart Destructible;

		public SlotConnection(Transform slot, DestructablePart destructible)
		{
			Slot = slot;
			Destructible = destructible;
		}
	}
	#endregion

	#region	public class BotSpawnPoint
	[System.Serializable]
	public class BotSpawnPoint
	{
		public MapPoint Point ;
		[HideInInspector]
		public string BotCodeName ;
	}
	#endregion

    public List<SplinePair> Splines
    {
        get { return _splines; }
    }

    public List<SlotConnection> SlotConnections {
        get { return _slotConnections; }
    }

    public List<string> BotsList
    {
        get { return _botsList; }
    }

    public HashSet<string> BotsSet
    {
        get { return _botsSet; }
    }

    public bool Locked
    {
        get { return _locked; }
    }

    public Pose PositionRestriction
    {
        get { return _positionRestriction; }
    }

    public Floor FloorNumber
    {
        get { return _floor; }
    }

    /// <summary>
    /// Shared by GetPoint and FindPoint: GetPoint writes the wanted id and FindPoint stores a
    /// match, so the two must run as one synchronous sequence.
    /// </summary>
    static MapPoint _seekPoint = null ;
	static int _pointId = 0 ;
	/// <summary>
	/// Only non-null points are stored; a destroyed point compares equal to null under Unity's
	/// operator, so its id is searched again.
	/// </summary>
	static Dictionary<int, MapPoint> _cache = new Dictionary<int, MapPoint>();
	/// <summary>
	/// The result is read right after OnNext, so a point is found only if the answering handlers
	/// run during that call; _seekPoint is reset so a later search cannot return a stale match.
	/// </summary>
	public static MapPoint GetPoint(int pointId)
	{
		MapPoint point;
		if(_cache.TryGetValue(pointId, out point) && point != null)
		{
			return point;
		}

		_pointId = pointId ;
		CommandsStreams.Main.OnNext(EVENT_GET_POINTS, new Action<MapPoint>(FindPoint));
		point = _seekPoint ;
		_seekPoint = null ;

		if(point != null)
		{
			_cache[pointId] = point;
		}

		return point;
	}
	static void FindPoint(MapPoint point)
	{
		if(point.Id == _pointId)
		{
			_seekPoint = point ;
		}
	}

    /// <summary>
    /// SlotsCount counts connections, or 1 when there are none; an index below it is passed on to
    /// GetSlotByIndex.
    /// </summary>
    public static SlotData GetSlot(int pointId, int slotIndex)
    {
        var point = GetPoint(pointId);
        return point != null && slotIndex < point.SlotsCount ? point.GetSlotByIndex(slotIndex) : null;
    }

    #region Monobehaviour
    /// <summary>
    /// A fresh CompositeDisposable is made on each enable, so a point that is disabled and enabled
    /// again answers the broadcast once more.
    /// </summary>
    void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<MapPoint>>(EVENT_GET_POINTS, OnGetPoints));
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void OnGetPoints(Action<MapPoint> callback)
    {
        callback(this);
    }
	#endregion

	public bool SpawnPoint;
	public bool AllyOnly;
	public int Id;
	public int GroupId;
	public Destructable Destructable;
	public float RadiusMeleeAttack;
	
	/// <summary>
	/// Directed links: the traversals and left and right lookups follow only this point's own list,
	/// not the lists that point back to it.
	/// </summary>
	public List<MapPoint> Neighbors = new List<MapPoint>();
	/// <summary>
	/// Points whose busy slots block this one in GetFreeNeighbors and that Start can lock; the
	/// editor keeps this list mirrored on both sides.
	/// </summary>
	public List<MapPoint> Related = new List<MapPoint>();
	public List<AllowedAction> AllowedActions = new List<AllowedAction>();
	
	[HideInInspector]
	public List<BotSpawnPoint> SpawnPoints = new List<BotSpawnPoint>();
    public ViewSide Side = ViewSide.Center;

    [SerializeField]
    private List<SplinePair> _splines = new List<SplinePair>();

    [SerializeField]
    private List<Transform> _sortedSlots = new List<Transform>();

    [SerializeField, HideInInspector]
    private List<string> _botsList = new List<string>();
    /// <summary>
    /// Filled from _botsList in Awake; it is not serialized.
    /// </summary>
    private HashSet<string> _botsSet = new HashSet<string>();

	[SerializeField]
	private List<SlotConnection> _slotConnections;

	[SerializeField]
	private bool _lockRelatedPoints;

	[SerializeField]
	private Pose _positionRestriction;

	[SerializeField]
	private Floor _floor;

	/// <summary>
	/// Runtime slots built in Awake or by AddSlot; every slot query reads this list, not the
	/// connections.
	/// </summary>
	List<SlotData> _slots = new List<SlotData>();
	private CompositeDisposable _subscriptions;

	/// <summary>
	/// Counts the other slots lying further to -x in this point's local frame; for slots at x = -1,
	/// 0 and 1 the middle one gets 1. Slots at equal x get the same result.
	/// </summary>
	public int GetSlotIndexByX(SlotData slot)
	{
		var result = 0;
		var xPos = transform.InverseTransformPoint(slot.Transform.position).x;
		foreach (var s in _slots)
		{
			if (s == slot)
				continue;
			var otherXPos = transform.InverseTransformPoint(s.Transform.position).x;
			if (otherXPos < xPos)
				result++;
		}

		return result;
	}

	/// <summary>
	/// Lazy breadth-first walk over Neighbors: each reachable point is yielded once, nearer hops
	/// first, and the start point is yielded only when addSelf is true.
	/// </summary>
	public IEnumerable<MapPoint> EnumAllPointsInGraph(bool addSelf)
	{
		if(addSelf)
		{
			yield return this;
		}

		List<MapPoint> visited = new List<MapPoint>() { this };
		Queue<MapPoint> queue = new Queue<MapPoint>();
		queue.Enqueue(this);

		while (queue.Count > 0)
		{
			var point = queue.Dequeue();

			foreach (var c in point.Neighbors)
			{
				if (!visited.Contains(c))
				{
					queue.Enqueue(c);
					visited.Add(c);
					yield return c;
				}
			}
		}
	}

#region	Editor
	/// <summary>
	/// Runs in the editor on inspector changes; slot connections are synced first, then the id and
	/// name are checked, then self and null references are dropped.
	/// </summary>
	public void OnValidate()
	{
		ConnectSlots();

		// check for the presense of the same id in this prefabs
		ValidateId();

		// remove self in neightbors
		// clear from nulls
		ClearInvalidPoints();
	}

	/// <summary>
	/// Removes entries pointing at this point or at null, and spline pairs missing either their
	/// point or their spline.
	/// </summary>
	void ClearInvalidPoints()
	{
		for(int id = 0; id < Neighbors.Count; ++id)
		{
			if(Neighbors[id] == this || Neighbors[id] == null)
			{
				Neighbors.RemoveAt(id);
			}
		}

		for(int id = 0; id < Related.Count; ++id)
		{
			if(Related[id] == this || Related[id] == null)
			{
				Related.RemoveAt(id);
			}
		}

		for(int id = 0; id < Splines.Count; ++id)
		{
			if(Splines[id].Point == this || Splines[id].Spline == null || Splines[id].Point == null)
			{
				Splines.RemoveAt(id);
			}
		}
	}

	/// <summary>
	/// Keeps only the rotation around y and resets scale to one, so local-x comparisons here are
	/// not skewed by tilt or scale.
	/// </summary>
	void ClearTransform()
	{
		var eulerAngles = transform.eulerAngles;
		eulerAngles.x = 0;
		eulerAngles.z = 0;
		transform.eulerAngles = eulerAngles;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Climbs until the parent is missing or carries a SplitSceneManager. Ids are checked only in
	/// the second case, against every point under that transform; a point under a scene root
	/// without one is left alone.
	/// </summary>
	void ValidateId()
	{
		var root = transform;
		while(IsRoot(root))
		{
			root = root.parent;
		}

		if(root == null || root.parent == null)
		{
			return;
		}

		ValidateId(root.GetComponentsInChildren<MapPoint>());
	}

	/// <summary>
	/// On a clash this point takes one more than the highest id present; with ids {3, 5, 3} and
	/// this point at 3 it becomes 6. The name is fixed up either way, and the return value reports
	/// only an id change.
	/// </summary>
	public bool ValidateId(MapPoint[] points)
	{
		var isChanged = false;
		var repeat = points.Find(point => point.Id == Id && this != point);
		if(repeat != null)
		{
			var max = points.Max(item=>item.Id);
			Id = ++max;
			isChanged = true;
		}

		ValidateName();

		return isChanged;
	}

	/// <summary>
	/// Keeps the name ending in "(Id)": with Id 7, "Point (2)" becomes "Point (7)" and "Point"
	/// becomes "Point (7)".
	/// </summary>
	public void ValidateName()
	{
		var isChanged = false;
		if(Regex.IsMatch(name, "\\((\\d+)\\)$"))
		{
			var replacement = Regex.Replace(name, "\\((\\d+)\\)$", string.Format("({0})", Id));
			if (replacement != name)
			{
				name = replacement;
				isChanged = true;
			}
		}
		else
		{
			name = string.Format("{0} ({1})", name, Id);
			isChanged = true;
		}
	}

	/// <summary>
	/// True while the transform has a parent that does not carry a SplitSceneManager, which tells
	/// ValidateId to keep climbing.
	/// </summary>
	bool IsRoot(Transform root)
	{
		return root != null && root.parent != null && root.parent.GetComponent<Tools.SplitSceneManager>() == null;
	}

#endregion

	/// <summary>
	/// Returns a new list in connection order; entries whose slot was deleted show up as null.
	/// </summary>
	public List<Transform> GetSlotsTransform()
	{
		return _slotConnections == null ? 
		    new List<Transform>() :
		    _slotConnections.ConvertAll(item=>item.Slot);
	}

	/// <summary>
	/// Each direct child without a connection is added with no destructible part. Entries whose
	/// transform was destroyed are then dropped, walking backwards so removals do not shift entries
	/// still to be checked. Nothing happens when the list is null, so such points never pick up
	/// children.
	/// </summary>
	public void ConnectSlots()
	{
		if(_slotConnections == null)
		{
			return;
		}

		var isChanged = false;
		foreach(Transform child in transform)
		{
			// Reaction on adding new slot
			if(_slotConnections.Find(item=>item.Slot == child) == null)
			{
				isChanged = true;
				_slotConnections.Add(new SlotConnection(child, null));
			}
		}

		// Reaction on removing slot
		for(var id = _slotConnections.Count-1; id >= 0; --id)
		{
			if(_slotConnections[id].Slot == null)
			{
				Debug.Log(id);
				isChanged = true;
				_slotConnections.RemoveAt(id);
			}
		}
	}

	public SlotData GetSlotByIndex(int posPointSlotIndex)
    {
        var r = _slots.Find(x => x.Index == posPointSlotIndex);
        Invs.Inv(r != null, "GetSlotByIndex r != null");
        return r;
    }

    /// <summary>
    /// Slots are built only when the connection list exists; entries with a null transform are
    /// skipped, so indices stay contiguous. If none remain, the point's own transform becomes its
    /// single slot.
    /// </summary>
    public void Awake()
    {
        foreach(var t in BotsList)
        {
            _botsSet.Add(t);
        }

		if(SlotConnections != null)
		{
			for(var id=0; id<_slotConnections.Count; ++id)
			{
				var slot = _slotConnections[id].Slot;
				var part = _slotConnections[id].Destructible;
				if(slot != null)
				{
					AddSlot(slot, part);				
				}
			}

			if(_slots.Count == 0)
			{
				AddSlot(transform, null);
			}
		}
    }

    /// <summary>
    /// Locking Related points makes them report busy slots, which in turn hides the points listing
    /// them from GetFreeNeighbors.
    /// </summary>
    public void Start()
    {
        if(_lockRelatedPoints)
        {
            for(var id = 0; id < Related.Count; ++id)
            {
                Related[id].SetLockState(true);
            }
        }

        if (LockedAtStart)
        {
            SetLockState(true);
        }
    }

    public bool LockedAtStart;

    /// <summary>
    /// Locks only the slots present at call time; slots added later keep IsLocked false.
    /// </summary>
    public void SetLockState(bool isLocked)
    {
        if (_locked == isLocked)
        {
            return;
        }

        for (var id = 0; id < _slots.Count; ++id)
        {
            _slots[id].IsLocked = isLocked;
        }

        _locked = isLocked;
    }

    private bool _locked;
    /// <summary>
    /// A transform already in the list is ignored, so repeated calls do not add duplicates; a new
    /// slot gets the next index.
    /// </summary>
    public void AddSlot(Transform t, DestructablePart part = null)
    {
        var s = _slots.Find(x => t.Equals(x.Transform));
        if (s == null)
        {
			var slotData = new SlotData
			{
				Point = this,
				Transform = t, 
				IsFree = true, 
				Index = _slots.Count, 
				DestructablePart = part
			};

            _slots.Add(slotData);
        }
    }

    /// <summary>
    /// Does not mark the slot taken, and throws when there are no slots.
    /// </summary>
    public SlotData TakeFirstSlot()
    {
        return _slots[0];
    }

    /// <summary>
    /// With two or more sorted slots, the one with the smallest local x returns 1 and the largest
    /// returns -1; for x = -1, 0, 1 the middle slot, like a lone slot, falls back to Side: Left
    /// gives 1, Right gives -1, otherwise 0.
    /// </summary>
    public int GetOrientation(SlotData slot)
    {
        InitSortedSlots();

        if (_sortedSlots.Count > 1)
        {
            if (_sortedSlots.First() == slot.Transform)
            {
                return 1;
            }

            if (_sortedSlots.Last() == slot.Transform)
            {
                return -1;
            }
        }
        
        return Side == ViewSide.Left ? 1 : (Side == ViewSide.Right ? -1 : 0);
    }

    private void InitSortedSlots()
    {
        // Rebuilt only when the counts differ; the list is cleared and refilled from the current
        // connections.
        if (_slotConnections != null && _sortedSlots.Count != _slotConnections.Count)
        {
            _sortedSlots.Clear();
            _sortedSlots.AddRange(GetSlotsTransform());
            // Null transforms sort first, the rest by ascending local x, so First is the leftmost
            // and Last the rightmost slot.
            _sortedSlots.Sort((first, second) =>
            {
                if (first == null && second == null)
                {
                    return 0;
                }

                if (first == null)
                {
                    return -1;
                }

                if (second == null)
                {
                    return 1;
                }

                var perFirst = transform.InverseTransformPoint(first.position);
                var perSecond = transform.InverseTransformPoint(second.position);
                return perFirst.x.CompareTo(perSecond.x);
            });
        }
    }

    /// <summary>
    /// A single neighbor at local x &lt;= 0 gives null; otherwise the neighbor ranked highest by
    /// MaxGetter, its local x, is returned, even when all neighbors lie on one side.
    /// </summary>
    public MapPoint GetRightPoint()
    {
        if (Neighbors.Count == 1 && GetLocalPositionX(Neighbors[0]) <= 0)
        {
            return null;
        }

        return Neighbors.FindMax(MaxGetter);
    }

    /// <summary>
    /// Mirror of GetRightPoint: a lone neighbor at x &gt; 0 gives null, otherwise the neighbor with
    /// the smallest local x, found by maximising its negated value.
    /// </summary>
    public MapPoint GetLeftPoint()
    {
        if (Neighbors.Count == 1 && GetLocalPositionX(Neighbors[0]) > 0)
        {
            return null;
        }

        return Neighbors.FindMax(MinGetter);
    }

	/// <summary>
	/// The pooled object's own transform is the only slot and no connection list exists, so
	/// SlotsCount reports 1 and SelfSlot finds that slot.
	/// </summary>
	public static MapPoint CreatePoint(int id, Vector3 position, Quaternion rotation)
	{
		var go = Singleton<SharedPool>.Instance.GetEmptyObject();
		var point = go.AddComponent<MapPoint>();
		point.Id = id;
		go.transform.SetPositionAndRotation(position, rotation);
		point.AddSlot(go.transform, null);

		return point;
	}

	/// <summary>
	/// Two child slots sit one unit to local left and right; they are added both as runtime slots
	/// (left index 0, right index 1) and as connections, so SlotsCount is 2 and GetOrientation
	/// gives 1 for the left and -1 for the right.
	/// </summary>
	public static MapPoint CreateAllyPoint(int id, Vector3 position, Quaternion rotation)
	{
		var go = Singleton<SharedPool>.Instance.GetEmptyObject();
		var point = go.AddComponent<MapPoint>();
		point.Id = id;
		go.transform.SetPositionAndRotation(position, rotation);

		if(point._slotConnections == null)
			point._slotConnections = new List<SlotConnection>();

		var slotLeft = Singleton<SharedPool>.Instance.GetEmptyObject().transform;
		slotLeft.parent = go.transform;
		slotLeft.localRotation = Quaternion.identity;
		slotLeft.localPosition = Vector3.left;
		point.AddSlot(slotLeft, null);
		point._slotConnections.Add(new SlotConnection(slotLeft, null));

		var slotRight = Singleton<SharedPool>.Instance.GetEmptyObject().transform;
		slotRight.parent = go.transform;
		slotRight.localRotation = Quaternion.identity;
		slotRight.localPosition = Vector3.right;
		point.AddSlot(slotRight, null);
		point._slotConnections.Add(new SlotConnection(slotRight, null));

		return point;
	}

    private float MaxGetter(MapPoint point)
    {
        return GetLocalPositionX(point);
    }

    private float MinGetter(MapPoint point)
    {
        return -GetLocalPositionX(point);
    }

    /// <summary>
    /// Measured in this point's local frame, so rotation and scale of the point change the result.
    /// </summary>
    public float GetLocalPositionX(MapPoint point)
    {
        var relativePos = transform.InverseTransformPoint(point.transform.position);
        return relativePos.x;
    }

    public SlotData TakeFreeSlot()
    {
        var slot = GetFreeSlot();
        if (slot != null)
        {
            slot.IsFree = false;
        }

        return slot;
    }

    /// <summary>
    /// Priority order runs from orientation -1 to 1, so the last entry is the leftmost slot, or one
    /// whose Side fallback gives 1.
    /// </summary>
    public SlotData TakeLeftFreeSlot()
    {
        var slot = GetPriorityOrderedSlots().LastOrDefault();
        if (slot != null)
        {
            slot.IsFree = false;
        }

        return slot;
    }

    /// <summary>
    /// The first priority entry has the lowest orientation, the rightmost slot.
    /// </summary>
    public SlotData TakeRightFreeSlot()
    {
        var slot = GetPriorityOrderedSlots().FirstOrDefault();
        if (slot != null)
        {
            slot.IsFree = false;
        }

        return slot;
    }

    public SlotData GetSlot()
    {
        return _slots.Count > 0 ? _slots[0] : null;
    }

    /// <summary>
    /// Free slots with an intact destructible part come first; otherwise the first free slot, or
    /// null when every slot is taken or locked.
    /// </summary>
    public SlotData GetFreeSlot()
    {
        var wholeDestructibleSlots = GetSlotsWithWholeDestructible();
        return wholeDestructibleSlots.Count > 0 ? wholeDestructibleSlots.First() 
                                    : _slots.Find(x => x.IsFree);
    }

    /// <summary>
    /// OrderBy is stable, so slots with equal orientation keep their list order; only when no free
    /// slot has an intact destructible part are all free slots ordered.
    /// </summary>
    public List<SlotData> GetPriorityOrderedSlots()
    {
        var result = GetSlotsWithWholeDestructible().OrderBy(slotData => GetOrientation(slotData)).ToList();
        if (result.Count == 0)
        {
            result = _slots.FindAll(x => x.IsFree).OrderBy(slotData => GetOrientation(slotData)).ToList();
        }

        return result;
    }

    /// <summary>
    /// Uses IsFree, so locked slots are excluded even when their part is intact.
    /// </summary>
    public List<SlotData> GetSlotsWithWholeDestructible()
    {
        return _slots.FindAll(slot => slot.IsFree 
                                      && slot.DestructablePart != null 
                                      && slot.DestructablePart.State == DestructablePart.StateE.Solid);
    }

    /// <summary>
    /// Matches by transform rather than by reference; a locked slot still reads as not free
    /// afterwards.
    /// </summary>
    public void FreeSlot(SlotData slot)
    {
        var r = _slots.Find(x => x.Transform.Equals(slot.Transform));
        Invs.Inv(r != null, "slotData != null");
        r.IsFree = true;
    }

    public bool HasFreeSlot()
    {
        return _slots.Find(x => x.IsFree) != null;
    }

    /// <summary>
    /// Locked slots count as busy because IsFree is false for them.
    /// </summary>
    public bool HasBusySlot()
    {
        return _slots.Find(slot => !slot.IsFree) != null;
    }

    /// <summary>
    /// A neighbor qualifies only when it has a free slot and none of its Related points has a busy
    /// or locked slot.
    /// </summary>
    public List<MapPoint> GetFreeNeighbors()
    {
        return Neighbors.FindAll(point => point.HasFreeSlot() && !point.HasBusyRelated());
    }

    public bool HasBusyRelated()
    {
        return Related.Find(related => related != null && related.HasBusySlot()) != null;
    }

    public int FreeSlotCount()
    {
        return _slots.Count(slot => slot.IsFree);
    }

    /// <summary>
    /// Reports 1 for an empty or missing list to match the single self slot such a point has.
    /// </summary>
    public int SlotsCount { get { return _slotConnections == null || _slotConnections.Count == 0 ? 1 : _slotConnections.Count; } }

    /// <summary>
    /// Returns the first pair for that point, or null when there is none.
    /// </summary>
    public BezierSpline GetSpline(MapPoint point)
    {
        var splinePair = Splines.Find(pair => pair.Point == point);
        return  splinePair == null ? null : splinePair.Spline;
    }

    /// <summary>
    /// Depth-first with an explicit stack; points are marked visited when pushed, so each one
    /// appears once, starting with this point, in an order that differs from EnumAllPointsInGraph.
    /// </summary>
    public List<MapPoint> GetGraph()
    {
        var visited = new HashSet<MapPoint>();
        var stack = new Stack<MapPoint>();
        var graph = new List<MapPoint>();
        stack.Push(this);
        visited.Add(this);

        while (stack.Count > 0)
        {
            MapPoint current = stack.Pop();
            graph.Add(current);
            foreach(MapPoint node in current.Neighbors)
            {
                if (!visited.Contains(node))
                {
                    visited.Add(node);
                    stack.Push(node);
                }
            }
        }

        return graph;
    }

    #region Gizmos
    /// <summary>
    /// Editor side effects run on every redraw while selected: Related links are mirrored and the
    /// transform is flattened.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        GizmosDraw(true);

        // Update related
        UpdateRelatedPoints();
        // clip transform unnecessary elements
        ClearTransform();
    }

    void OnDrawGizmos()
    {
        GizmosDraw(false);
    }

    /// <summary>
    /// This point's list is the authority: other points that list it without being listed back drop
    /// it, and every point it lists gains it.
    /// </summary>
    void UpdateRelatedPoints()
    {
        MapPoint[] points = FindObjectsOfType<MapPoint>();
        for (var id = 0; id < points.Length ; ++id)
        {
            MapPoint point = points[id];
            if (point.Related.Contains(this) && !Related.Contains(point))
            {
                point.Related.Remove(this);
            }
        }

        foreach (MapPoint point in Related)
        {
            if (!point.Related.Contains(this))
            {
                point.Related.Add(this);
            }
        }
    }

    /// <summary>
    /// The selected point's neighbor lines are raised by 0.01 so they show above unselected ones;
    /// the incoming gizmo color is restored at the end.
    /// </summary>
    void GizmosDraw(bool isSelected)
    {
        Color inputColor = Gizmos.color;
        var position = transform.position;
        var delta = isSelected ? Vector3.up * 0.01f : Vector3.zero;

        if (SpawnPoint)
        {
            // Group 0 spawn points use the first color, every other group the second.
            Gizmos.color = GroupId == 0 ? new Color(11f / 255f, 118f / 255f, 223f / 255f, 1) : new Color(0.816f, 0.118f, 0.247f, 1f);
            Gizmos.DrawWireSphere(position + Vector3.up * 1.5f, 0.1f);
        }

        if (isSelected)
        {
            Gizmos.color = new Color(1f, 0.0f, 0.0f, 0.3f);
            Gizmos.DrawSphere(position, RadiusMeleeAttack);
        }

        Gizmos.color = isSelected ? Color.magenta : Color.black;
        RelatedDraw(position);
        if (!NeighborsDraw(position, delta)) { }

        // draw cross as point drawing
        Gizmos.DrawLine(transform.position + new Vector3(0.15f, 0, 0.15f), transform.position - new Vector3(0.15f, 0, 0.15f));
        Gizmos.DrawLine(transform.position + new Vector3(-0.15f, 0, 0.15f), transform.position - new Vector3(-0.15f, 0, 0.15f));

        // draw arrow which shows direction of point
        ArrowDraw(position, transform.forward);

        SlotsDraw();
        
        // return origin Gizmos.color
        Gizmos.color = inputColor;
    }

    /// <summary>
    /// Returns true only when there are no null or duplicate neighbors and, for a spawn point, at
    /// least one neighbor.
    /// </summary>
    bool NeighborsDraw(Vector3 position, Vector3 delta)
    {
        bool checkforNull = false;
        bool checkforDublicat = false;

        if (Neighbors != null)
        {
            int col = Neighbors.Count;
            for (int id = 0; id < col; ++id)
            {
                var mapPoint = Neighbors[id];
                if (mapPoint != null)
                {
                    Gizmos.DrawLine(position + delta, mapPoint.transform.position + delta);

                    for (var i = id + 1; i < col; ++i)
                    {
                        if (mapPoint == Neighbors[i])
                        {
                            checkforDublicat = true;
                        }
                    }
                }
                else
                {
                    checkforNull = true;
                }
            }

            var s = SpawnPoint ? col > 0 : true;
            return !checkforNull && !checkforDublicat && s;
        }

        return false;
    }

    bool RelatedDraw(Vector3 position)
    {
        if (Related != null)
        {
            var oldColor = Gizmos.color;
            Gizmos.color = new Color(191f / 255f, 241f / 255f, 107f / 255f, 1);

            var col = Related.Count;
            foreach (var point in Related)
            {
                // With mirrored Related lists each link is drawn once, from the point with the
                // higher id (by both when ids are equal); with ids 4 and 2 only point 4 draws.
                if (point != null && Id >= point.Id)
                {
                    Gizmos.DrawLine(position + Vector3.up * 0.2f, point.transform.position + Vector3.up * 0.2f);
                    Gizmos.DrawWireSphere(position + Vector3.up * 0.2f, 0.07f);
                    Gizmos.DrawWireSphere(point.transform.position + Vector3.up * 0.2f, 0.07f);
                }
            }

            Gizmos.color = oldColor;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Draws a post 1.5 units tall, a shaft half a unit behind and ahead of its top, and a head
    /// with two 0.25 barbs at 20 degrees off the backward direction; for Left or Right sides the
    /// head is shifted half a unit that way.
    /// </summary>
    void ArrowDraw(Vector3 position, Vector3 direction)
    {
        var rO = position - direction * 0.5f + Vector3.up * 1.5f;
        var angle = 20.0f;
        var arrowLength = 0.25f;
        var vec1 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + angle, 0) * new Vector3(0, 0, 1);
        var vec2 = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - angle, 0) * new Vector3(0, 0, 1);
        var pos = position + Vector3.up * 1.5f;
        var endPos = direction * 0.5f + pos;
        if (Side != ViewSide.Center)
            endPos += Quaternion.LookRotation(direction)
                      * (Side == ViewSide.Right ? Vector3.right : Vector3.left) * 0.5f;
        Gizmos.DrawLine(position, pos);
        Gizmos.DrawLine(rO, pos);
        Gizmos.DrawLine(pos, endPos);
        Gizmos.DrawRay(endPos, vec1 * arrowLength);
        Gizmos.DrawRay(endPos, vec2 * arrowLength);
    }

    /// <summary>
    /// When a transform appears twice, the earlier entry is drawn red; the color is reset after
    /// every entry.
    /// </summary>
    void SlotsDraw()
    {
        var col = Gizmos.color;

        if (_slotConnections != null)
        {
            var slotsCount = _slotConnections.Count;
            for (var id = 0; id < slotsCount; ++id)
            {
                var slot = _slotConnections[id].Slot;
                for (var id2 = id + 1; id2 < slotsCount; ++id2)
                {
                    if (_slotConnections[id2].Slot == slot)
                    {
                        Gizmos.color = Color.red;
                    }
                }

                if (slot != null && slot.transform != null)
                {
                    Gizmos.DrawWireSphere(slot.transform.position, 0.05f);
                }

                Gizmos.color = col;
            }
        }
    }
    #endregion

	/// <summary>
	/// Returns the slot built from the point's own transform, or null when all slots are children,
	/// as with CreateAllyPoint.
	/// </summary>
	public SlotData SelfSlot
	{
		get
		{
			Invs.Inv(_slots.Count>0, "_slots.Count>0");
			return _slots.Find(slot=>slot.Transform.Equals(transform));
		}
	}

    /// <summary>
    /// Matches group 0 points with exactly two neighbors; if several match, the one reported last
    /// wins, and null is returned when none does.
    /// </summary>
    public static MapPoint GetBlueCentralPoint()
    {
        MapPoint centerBlue = null;
        CommandsStreams.Main.OnNext(EVENT_GET_POINTS, new Action<MapPoint>(mapPoint =>
        {
            if (mapPoint.GroupId == 0 && mapPoint.Neighbors.Count == 2)
            {
                centerBlue = mapPoint;
            }
        }));

        return centerBlue;
    }

    /// <summary>
    /// The first group 1 spawn position becomes the reference; group 0 and other non-1 points with
    /// a non-negative id split into the center (two neighbors) and side points.
    /// </summary>
    public static MapPoint GetBlueMainSidePoint(bool left = true)
    {
        Vector3 spawnRed = Vector3.zero;
        MapPoint centerBlue = null;
        List<MapPoint> sideBlue = new List<MapPoint>();
        CommandsStreams.Main.OnNext(EVENT_GET_POINTS, new Action<MapPoint>(mapPoint =>
        {
            if (mapPoint.GroupId == 1)
            {
                if (mapPoint.SpawnPoint && spawnRed == Vector3.zero)
                {
                    spawnRed = mapPoint.transform.position;
                }                
            }

            else if (mapPoint.Id >= 0)
            {
                if (mapPoint.Neighbors.Count == 2)
                {
                    centerBlue = mapPoint;
                }

                else
                {
                    sideBlue.Add(mapPoint);
                }
            }                
        }));

        List<Pair> pairs = new List<Pair>(sideBlue.Count);
        for (int i = 0; i < sideBlue.Count; i++)
        {
            var point = sideBlue[i];
            // Only side points linked from the center are ranked; pairs keep their index in
            // sideBlue so the final pick maps back.
            if (!centerBlue.Neighbors.Contains(point))
            {
                continue;
            }

            var direction1 = spawnRed - point.transform.position;
            var direction2 = centerBlue.transform.position - point.transform.position;
            // The cross product's y is positive when the center lies to the right while facing the
            // red spawn: point at origin, spawn at (0,0,10), center at (5,0,0) gives 10*5 - 0*0 =
            // 50.
            pairs.Add(new Pair {index = i, vector = Vector3.Cross(direction1, direction2)});
        }

        pairs.Sort((a, b) => a.vector.y.CompareTo(b.vector.y));

        // After ascending sort, left takes the largest y and right the smallest; a point at
        // (10,0,0) with the same spawn and center gives -50 and is returned as right.
        return left ? sideBlue[pairs.Last().index] : sideBlue[pairs.First().index];
    }

    /// <summary>
    /// Same ranking as GetBlueMainSidePoint, but every side point is compared, and only the
    /// center's position is kept.
    /// </summary>
    public static MapPoint GetBlueSidePoint(bool left = true)
    {
        Vector3 spawnRed = Vector3.zero, centerBlue = Vector3.zero;
        List<MapPoint> sideBlue = new List<MapPoint>();
        CommandsStreams.Main.OnNext(EVENT_GET_POINTS, new Action<MapPoint>(mapPoint =>
        {
            if (mapPoint.GroupId == 1)
            {
                if (mapPoint.SpawnPoint && spawnRed == Vector3.zero)
                {
                    spawnRed = mapPoint.transform.position;
                }
            }

            else if (mapPoint.Id >= 0)
            {
                if (mapPoint.Neighbors.Count == 2)
                {
                    centerBlue = mapPoint.transform.position;
                }

                else
                {
                    sideBlue.Add(mapPoint);
                }
            }
        }));

        List<Pair> pairs = new List<Pair>(sideBlue.Count);
        for (int i = 0; i < sideBlue.Count; i++)
        {
            var point = sideBlue[i];
            var direction1 = spawnRed - point.transform.position;
            var direction2 = centerBlue - point.transform.position;
            pairs.Add(new Pair { index = i, vector = Vector3.Cross(direction1, direction2) });
        }

        pairs.Sort((a, b) => a.vector.y.CompareTo(b.vector.y));

        return left ? sideBlue[pairs.Last().index] : sideBlue[pairs.First().index];
    }
}
