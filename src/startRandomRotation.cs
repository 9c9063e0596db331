using UnityEngine;

public partial class startRandomRotation : MonoBehaviour {

	public Vector3 rndMult;
	private Vector3 startRotation;
	
	void Start ()
	{
		startRotation = transform.localEulerAngles;
	}
	
	void OnEnable ()
	{
		// Each axis of a random unit direction is scaled by rndMult and then added to the starting
		// angles.
		Vector3 rndRot = Vector3.Scale(Random.onUnitSphere, rndMult);
		rndRot += startRotation;
		transform.Rotate(rndRot);
		print (rndRot);
	}
}
