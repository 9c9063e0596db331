/*
 * On each enable, sets local rotation to the Awake-time angles plus a random direction scaled per
 * axis by _rndMult.
 */
using UnityEngine;

public partial class RandomStartRotation : MonoBehaviour
{
	[SerializeField]
	private Vector3 _rndMult;
	private Vector3 _startRotation;

	void Awake()
	{
		_startRotation = transform.localEulerAngles;
	}
	void OnEnable()
	{
		var rnd = Vector3.Scale(Random.onUnitSphere, _rndMult);
		rnd += _startRotation;
		transform.localEulerAngles = rnd;

	}
}
