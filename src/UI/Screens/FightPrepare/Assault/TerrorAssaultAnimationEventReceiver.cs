/*
 * Receives an animation event by method name and forwards it to the cut-scene controller, which
 * ends that controller's Execute wait loop.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultAnimationEventReceiver : MonoBehaviour
	{
		[SerializeField] private TerrorAssaultCutSceneController _cutSceneController;

		[UsedImplicitly]
		public void OnAnimationFinish()
		{
			_cutSceneController.OnAnimationFinish();
		}
	}
}
