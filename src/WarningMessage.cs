/*
 * Popup that displays a string taken from its opening context. Pressing OK sends UIManager.back on
 * the main stream.
 */
using Assets.Scripts.Common;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class WarningMessage : MonoBehaviour, IInitWithContext
{
	public Text MessageLabel;

	public void InitWithContext(object context)
	{
		MessageLabel.text = context.GetFromContext<string>();
	}

	public void OnOk()
	{
		CommandsStreams.Main.OnNext("UIManager.back");
	}
}
