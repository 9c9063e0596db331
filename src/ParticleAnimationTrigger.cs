/*
 * Starts or stops a particle system together with its direct children, beginning stopped at Start;
 * StartEmit and StopEmit are the public entry points.
 */
using UnityEngine;

public class ParticleAnimationTrigger : MonoBehaviour {
    public ParticleSystem particleSys;
	// Use this for initialization
	void Start () {
        StopEmit();
	}

    public void StartEmit()
    {
        particleSys.Play();
        //Play all the child systems
        if (particleSys.transform.childCount != 0)
        {
            // Only direct children are visited, and each one's ParticleSystem component is used
            // directly.
            for (int i = 0; i < particleSys.transform.childCount; i++)
            {
                particleSys.transform.GetChild(i).GetComponent<ParticleSystem>().Play();
            }
        }
    }
    public void StopEmit()
    {
        particleSys.Stop();
        //Stop all the child systems
        if (particleSys.transform.childCount != 0)
        {
            for (int i = 0; i < particleSys.transform.childCount; i++)
            {
                particleSys.transform.GetChild(i).GetComponent<ParticleSystem>().Stop();
            }
        }
    }
}
