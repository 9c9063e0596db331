/*
 * Moves this object so it keeps a fixed offset from a followed object. The offset is captured in
 * Awake or whenever FollowObject is assigned.
 */
using UnityEngine;

public partial class PositionConstraint : MonoBehaviour
{
	[SerializeField]
	private GameObject followObject;

	private Vector3 _followObjOffset;

	public GameObject FollowObject
	{
		get { return followObject; }
		set
		{
			followObject = value;
			UpdateOffset();
		}
	}

	private void Awake()
	{
		UpdateOffset();
	}

	private void UpdateOffset()
	{
		if (followObject != null)
		{
			_followObjOffset = followObject.transform.position - transform.position;
		}
	}

	void Update()
	{
		if (followObject != null)
		{
			// Only position follows: an offset of (2,0,0) with the target at (5,0,0) puts this at
			// (3,0,0).
			transform.position = followObject.transform.position - _followObjOffset;
		}
	}
}
