/*
 * Collects warnings, errors and exceptions reported through Unity's log callback into one growing
 * string. It draws that string in a text area over the screen while the component is enabled.
 */
using UnityEngine;

internal class LogCallback : EmptyMonoBehaviour
{
	private string _output = string.Empty;

	private void OnEnable()
	{
		Application.RegisterLogCallback(HandleLog);
	}

	private void OnDisable()
	{
		// Passing null removes the handler on disable; the collected text is kept.
		Application.RegisterLogCallback(null);
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Warning)
		{
			// Each entry is the message, then a STACK marker and the stack trace, set apart from
			// the previous entry by a blank line. The text is never trimmed.
			_output += "\n\n";
			_output += logString;
			_output += "\nSTACK\n";
			_output += stackTrace;
		}
	}

	private void OnGUI()
	{
		if (!string.IsNullOrEmpty(_output))
		{
			GUI.TextArea(new Rect(10, 10, Screen.width - 50, Screen.height - 50), _output);
		}
	}
}
