/*
 * Loops shooting animations for a set of shooters. OnEnable validates the inspector values,
 * throwing on bad ones, subscribes to animation events, and starts a random real-time pause. After
 * the pause every item gets a Shoot trigger with a random variant and speed. A "Shoot" event from
 * an item fires its target animation and particles, and the first item's finish event starts the
 * next pause, so Items[0] paces the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    public class ShootersController : MonoBehaviour {
		public List<Item> Items;
		/// <summary>
		/// Pause bounds in real-time seconds; Min must not exceed Max or OnEnable throws.
		/// </summary>
		public float MinPauseValue;
		public float MaxPauseValue;

		private CompositeDisposable _subscriptions;

		void OnEnable()
		{
			ValidateItems();
			_subscriptions = new CompositeDisposable()
			{
				CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
			};
			StartCoroutine(WaitRandomTimeAndStartAnimation());
		}

		void OnDisable()
		{
			// OnEnable creates a new collection, so disposing without nulling is enough for
			// re-enabling.
			_subscriptions.Dispose();
		}

		void ValidateItems()
		{
			if (MinPauseValue > MaxPauseValue)
			{
				throw new System.Exception("Incorrect pause values!");
			}
			if (Items.Count == 0)
			{
				throw new System.Exception("ActivityAnimationController has no items!");
			}
			Items.ForEach(item =>
			{
				if (item.Object == null)
				{
					throw new System.Exception("Item object is not specified!");
				}
			});
		}

		void OnMecanimEvent(string mecanimEvent, GameObject source)
		{
			// Only the first item's finish event restarts the cycle, so the other items never pace
			// it.
			if (Items.Count != 0 && Items[0].Object == source && mecanimEvent == "SceneActivityAnimationFinished" )
                OnSceneActivityAnimationFinished(source);

			if (mecanimEvent == "Shoot")
			{
				// Every item whose Object is the source shoots.
				for (int i = 0; i < Items.Count; i++)
				{
					if (source == Items[i].Object)
					{
						Shoot(i);
					}
				}
			}
			if (mecanimEvent == "StartAnim")
			{
				for (int i = 0; i < Items.Count; i++)
				{
						Items[i].Object.GetComponent<Animator>().SetTrigger("anim");
				}
			}
		}

		void OnSceneActivityAnimationFinished(GameObject source)
		{
			StartCoroutine(WaitRandomTimeAndStartAnimation());
		}

		IEnumerator WaitRandomTimeAndStartAnimation()
		{
			// Unscaled wait, so the pause still elapses while the game time scale is 0.
			var pause = Random.Range(MinPauseValue, MaxPauseValue);
			yield return new WaitForSecondsRealtime(pause);
            RunNextAnimation();
		}

		void RunNextAnimation()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				// Animation variant from 0 to 4.
				var var = Random.Range(0, 5);
				// Speed is 1 - (n + 1) / 20 for n from 0 to 4, giving 0.95 down to 0.75; n = 2
				// gives 0.85.
				var shootSpeed = 1f - (Random.Range(0, 5) + 1f) / 20f;
				Items[i].Object.GetComponent<Animator>().speed = shootSpeed;
				Items[i].Object.GetComponent<Animator>().SetInteger("random", var);
				Items[i].Object.GetComponent<Animator>().SetTrigger("Shoot");
			}
		}

		void Shoot(int i)
		{
			Items[i].target.GetComponent<Animator>().SetTrigger("Shoot");
			Items[i].particles.Play();
			if (Items[i].particles.transform.childCount != 0)
			{
				// Each direct child of the particles object must carry a ParticleSystem, which is
				// played as well.
				for (int j = 0; j < Items[i].particles.transform.childCount; j++)
				{
                    Items[i].particles.transform.GetChild(j).GetComponent<ParticleSystem>().Play();
				}
			}
		}

		[System.Serializable]
		public class Item
		{
			/// <summary>
			/// Object is the animated shooter matched against event sources, target receives the
			/// Shoot trigger, and particles play on each shot.
			/// </summary>
			public GameObject Object;
			public GameObject target;
			public ParticleSystem particles;
		}
	}
}
