/*
 * Flashes a white fill over an image by driving the "_FillColor" alpha of the image's material
 * along an animation curve. Awake gives the image its own copy of the material and makes the fill
 * transparent; the Blink coroutine then recolours the fill every frame until the curve's duration
 * has passed.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Bank
{
    public class BlinkManager : MonoBehaviour
    {
	    [SerializeField]
	    private Image _image;
		[SerializeField]
		private AnimationCurve _blinkCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.15f, 1), new Keyframe(0.3f, 0));

	    private void Awake()
	    {
			var clearWhite = Color.white;
			clearWhite.a = 0;
			// The copied material lets this image change _FillColor without affecting other images
			// that share the original material.
			_image.material = Instantiate(_image.material);
			_image.material.SetColor("_FillColor", clearWhite);
		}

	    private void StartBlink()
	    {
		    StartCoroutine(Blink());
	    }

	    private System.Collections.IEnumerator Blink()
	    {
		    var time = 0f;
		    // Each frame's alpha is the curve value at the elapsed time. With the default curve (0
		    // at 0 s, 1 at 0.15 s, 0 at 0.3 s, flat tangents), the alpha is about 0.5 at 0.075 s.
		    // The first colour is set only after one frame has been yielded.
		    while (time < _blinkCurve.GetDuration())
		    {
			    yield return null;
			    time += Time.deltaTime;
			    float alphaValue = _blinkCurve.Evaluate(time);
			    var changingColor = Color.white;
			    changingColor.a *= alphaValue;
				_image.material.SetColor("_FillColor", changingColor);
		    }
	    }

    }
}
