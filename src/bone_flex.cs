/*
 * Makes a bone lag behind its parent's motion: each LateUpdate restores the bone's rest local
 * position, smooth-damps from last frame's world position toward it, and clamps the lag to
 * maxPositionOffset.
 */
using UnityEngine;

public partial class bone_flex : MonoBehaviour
{
	[SerializeField]
	private float maxPositionOffset;
	[SerializeField]
	private float moveSmoothness = 1f;
	[SerializeField]
	private float maxSpeed = 1f;

	private Vector3 localPosition;
	private Vector3 currentPosition;
	
	void Start()
	{
		localPosition = transform.localPosition;
		currentPosition = transform.position;
	}

	void LateUpdate()
	{
		transform.localPosition = localPosition;
	
		// The velocity restarts at zero every frame, so SmoothDamp carries no speed from one frame
		// to the next.
		Vector3 refe=Vector3.zero;
		Vector3 target = Vector3.SmoothDamp(currentPosition, transform.position, ref refe, moveSmoothness, maxSpeed);
		float distance = Vector3.Distance(transform.position, target);
		target = distance > maxPositionOffset ? transform.position - (Vector3.Normalize (transform.position - target) * maxPositionOffset) : target;
		transform.position = target;
		currentPosition = target;
	}
}
