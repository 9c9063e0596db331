/*
 * Inspector settings for a grenade-based chosen ability; Awake reserves pooled grenade views sized
 * to the throw interval.
 */
using ServerSide;
using Tools;
using UnityEngine;
using GamePlay;

namespace Network.Client
{
	public class ChosenAbilitySettings : MonoBehaviour
	{
		public float StartDelay;
		public float Interval;
		public float RangeRadius;
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Grenades)]
		public int GrenadeItemId;
		public string AnimatorTriggerName;
		public Transform FireBone;
		public GameObject GrenadeView;

		public void Awake()
		{
			// About 5 seconds' worth of grenades, at most 15: Interval 0.5 gives 10, Interval 0.2
			// gives 15, and Interval 0 gives infinity, so the cap of 15 applies.
			var cnt = Mathf.RoundToInt(Mathf.Min(15, 5f / this.Interval));
			Singleton<SharedPool>.Instance.ReserveWithLimit(GrenadeView, cnt);
		}
	}
}
