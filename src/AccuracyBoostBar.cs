/*
 * Empties the cooldown bar on start and holds a disposable group that is created on enable and
 * disposed on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using Yarx;

public class AccuracyBoostBar : MonoBehaviour
{
	private CompositeDisposable _subscription;

	public UnityEngine.UI.Image CooldownBar;

	void Start()
	{
		CooldownBar.fillAmount = 0;
	}

	private void OnEnable()
	{
        _subscription = new CompositeDisposable();
	}

	private void OnSpawnNextWave(List<string> list, float cooldown)
	{
	}

	private void OnDisable()
	{
		_subscription.Dispose();
	}

	private void OnAimFireMode(bool isModeOn)
	{
		// Looks up the Animator on every call, so this object must carry one.
		gameObject.GetComponent<Animator>().SetBool("isPressed",isModeOn);
	}
}
