/*
 * Sets the Animator's "isAtBase" flag to true every time the object is enabled. The Animator is
 * cached in Awake, which runs before OnEnable.
 */
using UnityEngine;

namespace UI.Screens.CompanionsProfile
{
	[RequireComponent(typeof(Animator))]
	public class CompanionAtBase : MonoBehaviour
	{
		private Animator _animator;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			_animator.SetBool("isAtBase", true);
		}
	}
}
