/*
 * Plays the assault cut-scene as a coroutine step. It restarts the main animator and the child's
 * animator, waits frame by frame until an animation event reports the end, then asks the
 * transition view to fade out its background. Initialize should run before Execute so the child
 * transform is known.
 */
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultCutSceneController : MonoBehaviour, ICutSceneStep
	{
		[SerializeField] private Animator _animator;
		[SerializeField] private GameObject _blakePlaceholder;

		private Transform _blakeTransform;
		private bool _isPlaying;
		
		public void Initialize()
		{
			// The first child of the placeholder is taken as the character model.
			_blakeTransform = _blakePlaceholder.transform.GetChild(0);
			if(_blakeTransform == null)
				return;
			
			// Puts the character on this object's layer and resets its local position, rotation
			// and scale.
			Utils.SetLayerRecursivley(_blakePlaceholder, gameObject.layer);
			Utils.ResetLocalValues(_blakeTransform);
		}

		public IEnumerator Execute()
		{
			// Rebind resets the animator state so that repeated runs start from the beginning.
			_animator.Rebind();
			_animator.enabled = true;

			if (_blakeTransform != null)
			{
				Animator blakeAnimator = _blakeTransform.GetComponent<Animator>();
				if (blakeAnimator != null)
				{
					blakeAnimator.Rebind();
					// Sets the "Sturm" bool on the character animator, if present.
					blakeAnimator.SetBool("Sturm", true);
				}
			}

			_isPlaying = true;
			// Waits one frame at a time. Only OnAnimationFinish ends the wait, so if that event
			// never fires, the step never completes.
			while (_isPlaying)
			{
				yield return null;
			}
			
			CommandsStreams.Main.OnNext<bool>("TransitionView.FadeBackground", false);
		}

		public void OnAnimationFinish()
		{
			_isPlaying = false;
		}

		public void Dispose()
		{
		}
	}
}
