/*
 * Turns base camera touch input on while this object is enabled and off when it is disabled.
 */
using UnityEngine;
using Yarx;

namespace GamePlay
{
	public class BaseController : MonoBehaviour
	{
		public void OnEnable()
		{
			CommandsStreams.Main.OnNext("BaseCameraController.setBaseTouch", true);
		}

		public void OnDisable()
		{
		    CommandsStreams.Main.OnNext("BaseCameraController.setBaseTouch", false);
		}
    }
}
