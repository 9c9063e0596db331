/*
 * Base for mission reward screens: it routes context initialization to the subclass's Init and
 * offers a signed formatter. E.g. 5 gives "+5", 0 gives "0", and -3 gives MINUS_CHAR followed by
 * 3.
 */
using UnityEngine;

namespace UI.Screens
{
	public abstract class MissionRewardBaseScreen : MonoBehaviour, IInitWithContext
	{
		protected abstract void Init(object context);

		public void InitWithContext(object context)
		{
			Init(context);
		}

		public static string GetSignedValue(int value)
		{
			if (value > 0)
			{
				return "+" + Mathf.RoundToInt(value);
			}

			if (value == 0)
			{
				return "0";
			}

			return Assets.Scripts.Common.Utils.MINUS_CHAR + System.Math.Abs(value);
		}
	}
}
