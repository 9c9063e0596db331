using Assets.Scripts.Common;
using UI.Screens.Helicopters;
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	/// <summary>
	/// Sets up a loaded helicopter model for the assault scene: resets its transform, swaps in the
	/// assigned animator controller, highlights it, and matches the parent's layer.
	/// </summary>
	public class TerrorAssaultHelicopterModelLoader : HelicopterHangarModelLoader
	{
		[SerializeField] private RuntimeAnimatorController _runtimeAnimatorController;
		
		protected override void OnLoaded(GameObject model)
		{
			Utils.ResetLocalValues(model.transform);
			Animator animator = model.GetComponent<Animator>();
			if (animator != null)
			{
				animator.runtimeAnimatorController = _runtimeAnimatorController;
				animator.enabled = true;
				animator.Rebind();
			}
			Utils.SetHighlightEffect(model, (int) MeshEffectController.MeshType.Played, true, false);
			// The layer comes from the parent object, not from this loader.
			Utils.SetLayerRecursivley(model, transform.parent.gameObject.layer);
		}

		/// <summary>
		/// Does nothing until a model has been loaded into _loadedObject.
		/// </summary>
		public void ToggleModelAnimator(bool enabled)
		{
			if (_loadedObject == null)
			{
				return;
			}
			Animator animator = _loadedObject.GetComponent<Animator>();
			if (animator != null)
			{
				animator.enabled = enabled;
			}
		}
	}
}
