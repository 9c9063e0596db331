/*
 * Toggles a hologram display on animation events. Each "Hologram" event alternately grows a random
 * item to 1.4 scale or shrinks it back. At the end of each animation the default item's active
 * state flips. Setting Enabled to false stops the animation and snaps it to its end state.
 */
using System.Collections.Generic;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
	public class HologramController : MonoBehaviour
	{
		[SerializeField]
		private List<GameObject> _items;
		[SerializeField]
		private GameObject defaultItem;
		public float _appearSpeed;
		/// <summary>
		/// Animation progress, which is above 0 only while a grow or shrink is running and is reset
		/// to 0 when it finishes.
		/// </summary>
		private float _currentLerp;
		private int randItem;
		/// <summary>
		/// True while an item is shown or growing, and false once it is shrinking or hidden.
		/// </summary>
		private bool holostate;
		private bool _enabled = true;
		private CompositeDisposable _subscriptions;

		public bool Enabled
		{
			get { return _enabled; }

			set
			{
				_enabled = value;
				if (!_enabled)
				{
					this.StopAllCoroutines();
					// Does by hand what the stopped coroutine would have done at its end: final
					// scale, default item flipped, and items hidden after a shrink.
					if (_currentLerp > 0f)
					{
						_items[randItem].transform.localScale = holostate ? new Vector3(1.4f, 1.4f, 1.4f) : Vector3.zero;
						defaultItem.SetActive(!defaultItem.activeSelf);
						if (!holostate)
							_items.ForEach(innerObject => innerObject.SetActive(false));
						_currentLerp = 0;
					}
				}
			}
		}

		void OnEnable()
		{
			// Subscribes even while Enabled is false, as OnDisable always disposes; the handler
			// checks _enabled.
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));
			if (!_enabled)
				return;

			_items.ForEach(innerObject => innerObject.SetActive(false));
			defaultItem.SetActive(true);
		}

		void OnDisable()
		{
			if (_subscriptions == null)
				return;

			_subscriptions.Dispose();
			_subscriptions = null;
		}

		void OnMecanimEvent(string mecanimEvent, GameObject source)
		{
			if (mecanimEvent != "Hologram" || !_enabled)
				return;

			if (!holostate)
			{
				randItem = Random.Range(0, _items.Count);
				_items[randItem].SetActive(true);
				_items[randItem].transform.localScale = Vector3.zero;
				holostate = true;
				StartCoroutine(MyCoroutine(randItem));
			}
			else
			{
				holostate = false;
				// Reuses the same index so the item that was grown is the one that shrinks.
				StartCoroutine(MyCoroutine(randItem));
			}
		}

		System.Collections.IEnumerator MyCoroutine(int itemIndex)
		{
			do
			{
				// Lerping from the current scale with a growing factor eases in toward the target.
				// The loop ends once GameTime.DeltaTime times _appearSpeed sums to 1, for example
				// after 0.5 seconds of game time when _appearSpeed is 2.
				_currentLerp += GameTime.DeltaTime * _appearSpeed;
				if (holostate)
				{
					_items[itemIndex].transform.localScale = Vector3.Lerp(_items[itemIndex].transform.localScale, new Vector3(1.4f, 1.4f, 1.4f), _currentLerp);
				}
				else
				{
					_items[itemIndex].transform.localScale = Vector3.Lerp(_items[itemIndex].transform.localScale, Vector3.zero, _currentLerp);
				}
				yield return null;
			} while (_currentLerp < 1f);

			// Hidden after a grow and shown again after a shrink.
			defaultItem.SetActive(!defaultItem.activeSelf);
			if (!holostate)
			{
				_items.ForEach(innerObject => innerObject.SetActive(false));
			}
			_currentLerp = 0;
		}
	}
}
