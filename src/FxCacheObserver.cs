/*
 * Restarts all child particle systems, then counts down the longest of their durations in
 * LateUpdate and deactivates the object and its children at zero.
 */
using ProBuilder2.Common;
using ServerData;
using ServerSide.Time;
using UnityEngine;

internal class FxCacheObserver : MonoBehaviour
{
    ParticleSystem[] _particles;

    public float WaitTime { get; set; }

    public void Heat()
    {
        // The particle list is filled once, so systems added later are not picked up.
        if(_particles==null) 
            _particles = gameObject.GetComponentsInChildren<ParticleSystem>();
    }

    public void Init()
    {
        float maxDuraion = 0f;

        Heat();

        foreach(var particle in _particles)
        {
            particle.Clear();
            maxDuraion = Mathf.Max(maxDuraion, particle.main.duration);
            particle.Play();
        }

        // Without an Init call WaitTime stays 0, and the object deactivates on its first
        // LateUpdate.
        WaitTime = maxDuraion;
    }

    public void LateUpdate()
    {
        WaitTime -= GameTime.DeltaTime;
        if(WaitTime <= 0f)
        {

            gameObject.SetActiveRecursively(false);
        }
    }
}
