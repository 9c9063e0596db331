/*
 * Saves the drone's local transform pose when enabled and restores it when disabled. It also fires
 * the animator's scan trigger when its own animation raises a DronScan event.
 */
using System;
using UnityEngine;
using Yarx;

namespace UI
{
	public partial class DronController : MonoBehaviour
	{
		private CompositeDisposable _subscriptions;

		private Transform[] droneHierarchy;
		private Quaternion[] droneHierarchyRotation;

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable();

			_subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));

			// This includes the object's own transform along with its children, and the arrays are
			// resized to match in case the hierarchy changed.
			droneHierarchy = GetComponentsInChildren<Transform>();

			Array.Resize(ref droneHierarchyRotation, droneHierarchy.Length);
			Array.Resize(ref droneHierarchyScale, droneHierarchy.Length);

			for (int i = 0; i < droneHierarchy.Length; i++)
			{
				droneHierarchyRotation[i] = droneHierarchy[i].localRotation;
				droneHierarchyScale[i] = droneHierarchy[i].localScale;
			}
		}

		private void OnDisable()
		{
			for (int i = 0; i < droneHierarchy.Length; i++)
			{
				droneHierarchy[i].localRotation = droneHierarchyRotation[i];
				droneHierarchy[i].localScale = droneHierarchyScale[i];
			}

			// The pose is restored first, and then Rebind resets the animator to work from the
			// restored transforms.
			base.gameObject.GetComponent<Animator>().Rebind();
			_subscriptions.Dispose();
		}

		private void OnMecanimEvent(string mecanimEvent, GameObject source)
		{
			// The broadcast carries events for all objects, so both the event name and the source
			// are checked.
			if (mecanimEvent != "DronScan") return;
			if (source != base.gameObject) return;

			source.GetComponent<Animator>().SetTrigger("scan");
		}
	}
}
