using UnityEngine;

namespace Tools
{
	/// <summary>
	/// Requires a Camera on its GameObject; Start performs no work.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraAntiAliasingDisable : MonoBehaviour
	{
		private void Start()
		{
		}
	}
} 
