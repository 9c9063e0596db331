/*
 * Shakes a target object around its starting local position for the length of an animation curve,
 * scaling the motion by the curve's value over time. It either jitters randomly every frame or, in
 * wiggle mode, follows per-axis sine waves whose random amplitude drifts toward a new target. When
 * the curve's time runs out it loops or switches itself off, returning the object to its start.
 */
using UnityEngine;

public partial class Wiggler : MonoBehaviour {

    [SerializeField] bool _TurnOn;
    [SerializeField] bool _LoopOn;

    [SerializeField] GameObject _GameObject;
    [SerializeField] AnimationCurve _TimeCurve;

    [SerializeField] float _Freq = 10;
    [SerializeField] bool _TrueWiggleOn;
    [SerializeField] Vector3 _RNDMult;
    [SerializeField] Vector3 _SinOffset;

    Vector3 startPos;
    Vector3 rndAmp;
    Vector3 rndAmpNew;

    //Total time the animation takes
    float duration;

    float fDuration;
    //Time animation is curretly in
    float currentTime;
    float currentFTime;

    // Use this for initialization
    void Start () {
        startPos = _GameObject.transform.localPosition;
        // The curve's length is the time of its last key; zero is replaced by a tiny value to
        // avoid dividing by zero.
        duration = _TimeCurve.keys[_TimeCurve.length - 1].time;
        
        if (duration == 0)
            duration = 0.00001f;

        currentTime = 0;
        currentFTime = 0;

        if (_Freq == 0)
            _Freq = 0.00001f;

        // Each amplitude target lasts duration divided by _Freq: a 2 second curve at _Freq 10
        // gives a new target every 0.2 seconds.
        fDuration = duration / _Freq;

        rndAmp = Random.insideUnitSphere;
        rndAmpNew = Random.insideUnitSphere;
    }
	
	// Update is called once per frame
	void Update () {
        if (_TurnOn)
        {
            //The animation is still going
            if (currentTime < duration)
            {
                //Perform the wiggle
                if (_TrueWiggleOn)
                {
                    //Update the wiggle amp;

                    if (currentFTime > fDuration)
                    {
                        rndAmpNew = Random.insideUnitSphere;
                        currentFTime = 0;
                    }

                    // rndAmp is itself the previous frame's blend, so it keeps easing toward the
                    // target rather than moving linearly.
                    rndAmp = Vector3.LerpUnclamped(rndAmp, rndAmpNew, currentFTime/fDuration);

                    // Phase reaches π·_Freq at the curve's end, so _Freq 10 gives five full sine
                    // cycles per pass.
                    float sinusTime = Mathf.PI * _Freq*currentTime / duration;
                    Vector3 sinusXYZ = new Vector3(Mathf.Sin(sinusTime + _SinOffset.x), Mathf.Sin(sinusTime + _SinOffset.y), Mathf.Sin(sinusTime + _SinOffset.z));

                    _GameObject.transform.localPosition = startPos + Vector3.Scale(Vector3.Scale(rndAmp, _RNDMult), sinusXYZ) * _TimeCurve.Evaluate(currentTime);
                    currentTime += Time.deltaTime;
                    currentFTime += Time.deltaTime;
                }
                else
                {
                    _GameObject.transform.localPosition = startPos + Vector3.Scale(Random.insideUnitSphere, _RNDMult) * _TimeCurve.Evaluate(currentTime);
                    currentTime += Time.deltaTime;
                }
                
            }
            //Animation is done, what to do now
            else
            {
                if (_LoopOn)
                {
                    //Loop animation, reset to start position
                    currentTime = 0;
                    _GameObject.transform.localPosition = startPos;
                }
                else
                {
                    //Turn animation off and reset to startposition
                    _TurnOn = false;
                    currentTime = 0;
                    _GameObject.transform.localPosition = startPos;
                }
            }
        }
    }
}
