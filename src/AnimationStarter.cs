/*
 * On each enable, plays the Animation component's default clip from a chosen normalized start time
 * at a chosen normalized speed.
 */
using UnityEngine;

public class AnimationStarter : MonoBehaviour
{
    [Range(0, 1)]
    public float startTime;
	[Range(0.01f, 1f)]
	public float clipSpeed = 1;

	void OnEnable()
	{
		Animation ani = gameObject.GetComponent<Animation>();
        var animName = ani.clip.name;
        ani[animName].normalizedSpeed = clipSpeed;
        ani[animName].normalizedTime = startTime;
	    ani.Play(animName);
	}
}
