/*
 * Scales the event system's drag threshold with screen width, recomputing it at Start and on each
 * resolution update, and turns multi-touch off while the component is enabled.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
	public class DragThresholdCalculator : MonoBehaviour
	{
		[Range(0, 1)]
		[Tooltip("In percents of screen")]
		[SerializeField] private float _dragThresholdPercent = 0.02f;
		
		[SerializeField]
		private EventSystem _eventSystem;
	    private Yarx.CompositeDisposable _subscriptions;

        private void Start()
		{
			UpdatePixelDragThreshold();
		    _subscriptions = new Yarx.CompositeDisposable
		        {
                CommandsStreams.Main.Subscribe("QualitySettingsController.screenResolutionUpdated", UpdatePixelDragThreshold)
		        };
		}

		private void UpdatePixelDragThreshold()
		{
			// The cast truncates: a screen 1920 pixels wide at 0.02 gives 38.4, so the threshold
			// is 38 pixels.
			_eventSystem.pixelDragThreshold = (int)(Screen.width * _dragThresholdPercent);
		}

	    private void OnDestroy()
	    {
	        Utils.DisposeAndSetNull(ref _subscriptions);
	    }

	    void OnEnable()
	    {
	        Input.multiTouchEnabled = false;
	    }
		
	    void OnDisable()
	    {
	        Input.multiTouchEnabled = true;
	    }
	}
}
