/*
 * On start, passes the serialized values to a SetPhrase on the same object, but only when such a
 * component exists and at least one value is set.
 */
using UnityEngine;

namespace UI.Screens
{
	public class DummyTextValue : MonoBehaviour
	{
		[SerializeField]
		private string[] _values;

		private void Start()
		{
			if (_values != null && _values.Length >= 1)
			{
				SetPhrase setPhrase = GetComponent<SetPhrase>();
				if (setPhrase != null)
				{
					setPhrase.UpdatePhrase(_values);
				}
			}
		}
	}
}
