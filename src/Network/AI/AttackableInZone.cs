/*
 * Action base holding a hidden zone-attack flag and side, default Center.
 */
using GamePlay;
using UnityEngine;

namespace Network.AI
{
	public class AttackableInZone: ActionBase 
	{
		[HideInInspector]
		public bool AttackInZone;

		[HideInInspector]
		public ViewSide AttackSide = ViewSide.Center;
	}
}
