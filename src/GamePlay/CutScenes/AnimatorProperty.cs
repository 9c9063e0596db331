/*
 * Serializable description of one Animator parameter write. SetProperty uses only the value field
 * that matches AnimatorType and applies it under PropertyName.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.CutScenes
{
	[Serializable]
	public class AnimatorProperty
	{
		public enum AnimatorPropertyType
		{
			Trigger,
			Bool,
			Integer,
			Float
		}
		
		public AnimatorPropertyType AnimatorType;
		public string PropertyName;
		public int IntValue;
		public bool BoolValue;
		public float FloatValue;
		/// <summary>
		/// Defaults to -1. Only values above zero schedule a reset, and only for the Bool type.
		/// </summary>
		public float ResetBoolTime = -1;

		public void SetProperty(Animator animator, MonoBehaviour coroutineHolder)
		{
			switch (AnimatorType)
			{
				case AnimatorPropertyType.Trigger:
					animator.SetTrigger(PropertyName);
					break;
				case AnimatorPropertyType.Bool:
					animator.SetBool(PropertyName, BoolValue);
					
					// With BoolValue true and ResetBoolTime 0.5, the parameter is true for half a
					// second and then false. The reset always writes false, whatever BoolValue
					// was.
					if (ResetBoolTime > 0)
					{
						Action action = () => animator.SetBool(PropertyName, false);
						IEnumerator coroutine = Utils.DoSecondsLater(coroutineHolder, ResetBoolTime, action);
						// The delayed reset runs as a coroutine on coroutineHolder, so it does not
						// run if that holder is destroyed or its GameObject is deactivated first.
						coroutineHolder.StartCoroutine(coroutine);
					}
					break;
				case AnimatorPropertyType.Integer:
					animator.SetInteger(PropertyName, IntValue);
					break;
				case AnimatorPropertyType.Float:
					animator.SetFloat(PropertyName, FloatValue);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
