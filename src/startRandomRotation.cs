/*
 * On each enable, sets the local Euler angles to the first captured rotation plus a random unit
 * vector scaled per axis by rndMult.
 */
using UnityEngine;

public partial class startRandomRotation : MonoBehaviour {

	public Vector3 rndMult;
	private Vector3 startRotation;
	
	private bool startRotationSet;
	
	void Start ()
	{
		if (!startRotationSet)
		{
			startRotation = transform.localEulerAngles;
			startRotationSet = true;
		}
	}
	
	void OnEnable ()
	{
		// Called here because OnEnable runs before Start; the flag makes the base rotation
		// captured only once.
		Start ();
		Vector3 rndRot = Vector3.Scale(Random.onUnitSphere, rndMult);
		rndRot += startRotation;
		transform.localEulerAngles = rndRot;
		print (rndRot);
	}
}
