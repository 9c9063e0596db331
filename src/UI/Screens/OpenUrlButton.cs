/*
 * Opens the URL set in the inspector through Application.OpenURL when OpenUrl is called.
 */
using Assets.Scripts.Common;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	public class OpenUrlButton : MonoBehaviour
	{
		[SerializeField]
		string _url;

		public void OpenUrl()
		{
			Application.OpenURL(_url);
		}
	}
}
