/*
 * Plays idle activity animations on a set of scene objects, one item at a time, in a random
 * weighted order. After StartPauseValue seconds the first item is picked and triggered. When that
 * item's object broadcasts SceneActivityAnimationFinished, the item goes on cooldown or is hidden,
 * and after a random real-time pause the next item is picked. Other code can pause or resume items
 * by animator, or swap an item's object, through command-stream events subscribed while the
 * component is enabled. Awake and OnEnable snapshot transforms that OnDisable restores, so the
 * objects return to their initial pose when the component is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;

namespace UI
{
	public partial class ActivityAnimationController : MonoBehaviour
	{
		[Serializable]
		public class Item
		{
			/// <summary>
			/// The configured object; with SelectLastChild set, the animated object is its last
			/// child instead.
			/// </summary>
			public GameObject Object;
			public bool SelectLastChild;
			public string Trigger;
			/// <summary>
			/// Seconds the item stays unavailable after finishing, unless it is hidden.
			/// </summary>
			public float Cooldown;
			/// <summary>
			/// Relative chance of selection among the currently available items.
			/// </summary>
			public float Weight;
			public bool HideOnAnimationFinish;

			/// <summary>
			/// When set, the matching mecanim events from the item's object are forwarded as
			/// triggers to customAnimator.
			/// </summary>
			[Header("Control Sub-Animator")] public string startEvent;
			public string endEvent;
			public Animator customAnimator;

			/// <summary>
			/// Filled in Awake with every transform under the object, with a parallel array of
			/// their local rotations filled in OnEnable.
			/// </summary>
			[HideInInspector] public Transform[] objHierarchy;
			[HideInInspector] public Quaternion[] objHierarchyRotation;

			public Item()
			{
			}

			public GameObject GetObject()
			{
				if (!SelectLastChild)
				{
					return Object;
				}

				if (Object.transform.childCount == 0)
				{
					return Object;
				}

				var child = Object.transform.GetChild(Object.transform.childCount - 1);
				return child != null ? child.gameObject : Object;
			}

			/// <summary>
			///     Could be only if selectLastChild = false
			/// </summary>
			/// <param name="newObject"></param>
			public void SetObject(GameObject newObject)
			{
				if (!SelectLastChild)
				{
					Object = newObject;
				}
			}
		}

		public List<Item> Items;

		public float StartPauseValue;
		public float MinPauseValue;
		public float MaxPauseValue;

		public const string EVENT_PAUSE_ACTIVITIES_FOR_OBJECTS = "ActivityAnimationController.Pause";
		public const string EVENT_RESUME_ACTIVITIES_FOR_OBJECTS = "ActivityAnimationController.Resume";
		public const string EVENT_CHANGE_MODEL = "ActivityAnimationController.ChangeModel";

		private Item _currentItem;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Holds the time until which each finished item stays unavailable; hidden items are
		/// removed from it.
		/// </summary>
		private readonly Dictionary<Item, DateTime> _itemCooldowns = new Dictionary<Item, DateTime>();
		/// <summary>
		/// Objects of animators paused through the pause event; they are not picked.
		/// </summary>
		private readonly HashSet<GameObject> _pausedItems = new HashSet<GameObject>();


		//Restoring start object position.
		[HideInInspector] public List<Quaternion> _startTransformRotation;

		private void Awake()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				// Start positions and rotations are stored in the same order as Items, so
				// OnDisable can restore item i from index i.
				_startTransformPosition.Add(Items[i].GetObject().transform.position);
				_startTransformRotation.Add(Items[i].GetObject().transform.rotation);

				Items[i].objHierarchy = Items[i].GetObject().transform.GetComponentsInChildren<Transform>();

				// Sizes the rotation array to match the hierarchy; the values are written in
				// OnEnable.
				Array.Resize(ref Items[i].objHierarchyRotation, Items[i].objHierarchy.Length);
			}
		}

		private void OnEnable()
		{
			// Throws before any subscription or coroutine is set up when the pause bounds are
			// reversed or there are no items.
			ValidateItems();
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<string, GameObject>(
					"MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent),
				CommandsStreams.Main.Subscribe<Animator[]>(EVENT_PAUSE_ACTIVITIES_FOR_OBJECTS, PauseItems),
				CommandsStreams.Main.Subscribe<Animator[]>(EVENT_RESUME_ACTIVITIES_FOR_OBJECTS, UnpauseItems),
				CommandsStreams.Main.Subscribe<GameObject, GameObject>(EVENT_CHANGE_MODEL, OnChangeModel),
			};

			//Fix for critical animation bug
			for (int i = 0; i < Items.Count; i++)
			{
				// Snapshots each child's local rotation on every enable, and OnDisable writes
				// these back.
				for (int j = 0; j < Items[i].objHierarchy.Length; j++)
				{
					Items[i].objHierarchyRotation[j] = Items[i].objHierarchy[j].localRotation;
				}
			}

			StartCoroutine(WaitStartPauseAndRunFirstAnimation());
		}

		private void PauseItems(Animator[] animators)
		{
			for (int i = 0; i < animators.Length; i++)
			{
				var animator = animators[i];
				// Matched against an item's object, so pausing only affects items whose object
				// carries the given animator.
				_pausedItems.Add(animator.gameObject);
			}
		}

		private void UnpauseItems(Animator[] animators)
		{
			for (int i = 0; i < animators.Length; i++)
			{
				var animator = animators[i];
				_pausedItems.Remove(animator.gameObject);
			}
		}

		private void OnChangeModel(GameObject oldModel, GameObject newModel)
		{
			foreach (var item in Items)
			{
				if (item.GetObject() != oldModel)
				{
					continue;
				}

				item.SetObject(newModel);

				// If the replaced object was animating, it is finished as if its animation ended,
				// which also starts the next cycle.
				if (item == _currentItem)
				{
					//stop moving animation for the old model and start another items' animations
					OnSceneActivityAnimationFinished();
				}
			}
		}

		private void OnDisable()
		{
			//Restoring all positions, so object will be at it's initial position when component enables again
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].GetObject().transform.position = _startTransformPosition[i];
				Items[i].GetObject().transform.rotation = _startTransformRotation[i];


				for (int j = 0; j < Items[i].objHierarchy.Length; j++)
				{
					Items[i].objHierarchy[j].localRotation = Items[i].objHierarchyRotation[j];
				}
			}

			_subscriptions.Dispose();
		}

		private IEnumerator WaitStartPauseAndRunFirstAnimation()
		{
			yield return new WaitForSeconds(StartPauseValue);
			RunNextAnimation();
		}

		private void OnMecanimEvent(string mecanimEvent, GameObject source)
		{
			// Events from any object other than the current item's object are ignored.
			if (_currentItem == null || _currentItem.GetObject() != source)
			{
				return;
			}

			if (mecanimEvent == "SceneActivityAnimationFinished")
			{
				OnSceneActivityAnimationFinished();
				return;
			}

			if (_currentItem.customAnimator == null)
			{
				return;
			}

			if (_currentItem.startEvent != null && _currentItem.endEvent != null)
			{
				if (mecanimEvent == _currentItem.startEvent || mecanimEvent == _currentItem.endEvent)
				{
					UpdateLoopStatus(mecanimEvent);
				}
			}
		}

		private void UpdateLoopStatus(string mecanimEvent)
		{
			_currentItem.customAnimator.SetTrigger(mecanimEvent);
		}

		private void OnSceneActivityAnimationFinished()
		{
			if (_currentItem.HideOnAnimationFinish)
			{
				_currentItem.GetObject().SetActive(false);
				// A hidden item needs no cooldown, because inactive objects are skipped during
				// selection.
				_itemCooldowns.Remove(_currentItem);
			}
			else
			{
				// A 3 s cooldown finishing at time T makes the item unavailable until T + 3 s.
				_itemCooldowns[_currentItem] = DateTime.Now.AddSeconds(_currentItem.Cooldown);
			}

			_currentItem = null;
			StartCoroutine(WaitRandomTimeAndStartAnimation());
		}

		private IEnumerator WaitRandomTimeAndStartAnimation()
		{
			var pause = UnityEngine.Random.Range(MinPauseValue, MaxPauseValue);
			// This is a real-time wait, so the pause is not affected by time scale.
			yield return new WaitForSecondsRealtime(pause);

			RunNextAnimation();
		}

		private void ValidateItems()
		{
			if (MinPauseValue > MaxPauseValue)
			{
				throw new Exception("Incorrect pause values!");
			}

			if (Items.Count == 0)
			{
				throw new Exception("ActivityAnimationController has no items!");
			}
		}

		private void RunNextAnimation()
		{
			var item = GetRandomWeightedItem();

			// With nothing available, waits another random pause and tries again.
			if (item == null)
			{
				StartCoroutine(WaitRandomTimeAndStartAnimation());
				return;
			}

			// The integer Range excludes the maximum, so the value is 0 to 4, and it is set only
			// on child animators.
			var randomIdle= UnityEngine.Random.Range(0, 5);
			if (item.GetObject().GetComponent<Animator>() != null)
			{
				item.GetObject().GetComponent<Animator>().SetTrigger(item.Trigger);
			}
			else
			{
				var animators = item.GetObject().GetComponentsInChildren<Animator>();
				foreach (var animator in animators)
				{
					animator.SetInteger("random",randomIdle );
					animator.SetTrigger(item.Trigger);
				}
			}
			_currentItem = item;
		}

		private Item GetRandomWeightedItem()
		{
			var availItems = new List<Item>();
			Items.ForEach(item =>
			{
				// An item is skipped while its cooldown time is still now or later, while its
				// object is paused, or while that object is inactive in the hierarchy.
				if (_itemCooldowns.ContainsKey(item) && DateTime.Compare(_itemCooldowns[item], DateTime.Now) >= 0)
				{
					return;
				}

				if (item.GetObject() != null && _pausedItems.Contains(item.GetObject()))
				{
					return;
				}

				if (item.GetObject() != null && !item.GetObject().activeInHierarchy)
				{
					return;
				}

				availItems.Add(item);
			});

			var weightSum = availItems.Sum(item => item.Weight);
			// Weighted pick: weights 1 and 3 sum to 4, and a roll of 2.5 passes 1 and stops at 4,
			// choosing the second item. A zero weight sum rolls 0 and picks the first available
			// item.
			var random = UnityEngine.Random.Range(0, weightSum);
			float current = 0;
			foreach (var item in availItems)
			{
				current += item.Weight;
				if (random <= current)
				{
					return item;
				}
			}

			// Reached only when no item is available.
			return null;
		}
	}
}
