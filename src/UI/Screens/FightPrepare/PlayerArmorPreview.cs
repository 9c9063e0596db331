/*
 * Holds the animator controller that PlayerArmorLoader applies to a loaded armor model unless
 * default animation was requested.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare {
	public class PlayerArmorPreview : MonoBehaviour {
		[SerializeField]
		public RuntimeAnimatorController AnimatorController;
	}
}
