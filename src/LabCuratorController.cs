/*
 * After each second of real time, picks a random point from 0 to 3 and applies it to both this
 * object's animator and the curator animator, keeping the two in sync.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using UI.Screens.Mail;

public class LabCuratorController : MonoBehaviour {
	Animator animFly;

	public Animator animCurator;

	void Awake()
	{
		animFly = gameObject.GetComponent<Animator>();
	}

	void OnEnable()
	{
		StartCoroutine(WaitSecondAndStartAnimation());
	}

	IEnumerator WaitSecondAndStartAnimation()
	{
		yield return new WaitForSecondsRealtime(1.0f);
		var randItem = Random.Range(0, 4);
		animFly.SetInteger("Point", randItem);
		animCurator.SetInteger("Point", randItem);
		// Restarting itself makes the cycle repeat for as long as the object stays enabled.
		StartCoroutine(WaitSecondAndStartAnimation());
	}

}
