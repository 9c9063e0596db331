/*
 * Drives an explosion shader by feeding it an accumulated time, lifetime and displacement each
 * frame and turns the object toward the main camera. Start takes the material from a Renderer, or
 * clones a Line's material, and OnDestroy destroys it.
 */
using UnityEngine;

public class VolumetricExplosion : MonoBehaviour
{
    public float Speed = 1.0f;
    public float Displacement = 1.0f;
    public float Lifetime;

    private Material _material;
    private float _time;

    void Start()
    {
        var rendr = GetComponent<Renderer>();
        if (rendr != null)
        {
            _material = rendr.material;
        }
        else
        {
            var l = GetComponent<Line>();
            if (l != null)
            {
                _material = Instantiate(l.Material);
                l.Material = _material;
            }
        }
    }

    private void OnDestroy()
    {
        Destroy(_material);
    }

    void Update()
    {
        // Scaled by Speed and smoothed by smoothDeltaTime. A Renderer or a Line must exist,
        // because _material is used unchecked here.
        _time += Time.smoothDeltaTime * Speed;
        _material.SetFloat("_ExplosionTime", _time);
        _material.SetFloat("_Lifetime", Lifetime);
        _material.SetFloat("_Displacement", Displacement);
        
        var camera = Camera.main;
        transform.LookAt(camera.transform);
    }
}
