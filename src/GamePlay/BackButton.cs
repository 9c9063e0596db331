/*
 * Sends the UI back command on the shared command stream when invoked.
 */
using UnityEngine;
using Yarx;

namespace GamePlay
{
	class BackButton : MonoBehaviour
	{
		public void OnGuiBack()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
