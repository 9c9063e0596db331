/*
 * Turns a tab's selected look on or off by setting a bool parameter on its Animator.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.PlayerProfile
{
	public class AnimatorTab : MonoBehaviour
	{
		[SerializeField]
		Animator _animator;

		[SerializeField] 
		string _isSelectedAnimatorKey = "isSelected";

		void Awake()
		{
			// Falls back to the Animator on this same object when none was assigned.
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
		}

		public void SelectTab(bool isSelected)
		{
			_animator.SetBool(_isSelectedAnimatorKey, isSelected);
		}
	}
}
