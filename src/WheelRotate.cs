/*
 * Spins each listed wheel about its left axis by the angle that matches how far the target moved
 * this frame. The direction is set by VehicleMoveForward and VehicleMoveBack.
 */
using System.Collections.Generic;
using ServerSide.Time;
using UnityEngine;

public partial class WheelRotate : MonoBehaviour
{
	public Transform transformTarget;
	public List<Transform> wheels;
	public float wheelRadius;

	private float wheelCircumference = 0f;
	private float rotationSpeed = 0f;
	private float vel = 0f;
	private bool goForward = false;
	private Vector3 prevPosition;

	void Start ()
	{
		// This equals the true circumference, 2πr.
		wheelCircumference = 2f * Mathf.PI * wheelRadius;
	}
	
	void Update ()
	{
		// The speed comes from this frame's displacement, and the current position is stored for
		// the next frame.
		vel = Vector3.Distance(transformTarget.position, prevPosition) / GameTime.DeltaTime;
		prevPosition = transformTarget.position;
		// Speed times frame time gives back the distance, so with radius 0.5 (circumference about
		// 3.14) a move of 0.314 turns the wheels 36 degrees.
		rotationSpeed = vel / wheelCircumference * 360f * GameTime.DeltaTime;
		// Rotation is applied in degrees per frame, scaled by the frame time.
		for (int i = 0; i < wheels.Count; i++)
			if (goForward)
				wheels[i].Rotate(Vector3.left, -rotationSpeed);
			else 
				wheels[i].Rotate(Vector3.left, rotationSpeed);
	}

	public void VehicleMoveForward()
	{
		goForward = true;
	}
	
	public void VehicleMoveBack()
	{
		goForward = false;
	}
}
