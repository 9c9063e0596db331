/*
 * Each time the object is enabled, its required InputField is selected and activated for typing.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
	[RequireComponent(typeof(InputField))]
	public class AutoFocusInputField : MonoBehaviour
	{
		void OnEnable()
		{
			var inputField = GetComponent<InputField>();
			inputField.ActivateInputField();
			inputField.Select();
		}
	}
}
