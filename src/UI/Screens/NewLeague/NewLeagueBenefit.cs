/*
 * Shows a before and after pair of fractional values as whole percentages.
 */
using System.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.NewLeague
{
	public class NewLeagueBenefit : MonoBehaviour
	{
		[SerializeField]
		Text _oldValue;
		
		[SerializeField]
		Text _newValue;

		public void Init(float prev, float next)
		{
			SetValue(_oldValue, prev);			
			SetValue(_newValue, next);
		}

		void SetValue(Text label, float value)
		{
			// The cast truncates toward zero, so 0.255 gives "25%".
			label.text = string.Format("{0}%", (int) (value * 100f));
		}
	}
}
