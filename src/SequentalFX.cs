/*
 * Drives a flipbook shader on a particle system. Each frame, it writes into every live particle's
 * start colour the particle's age as a 0–1 fraction in red and a per-particle random value in
 * green. It then writes the particles back and sends the grid size, frame range, looping,
 * randomize and speed settings to the shared material. Frame counts are computed once in Start, so
 * later changes to the grid or frame range do not reach _totalFramesToPlay.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode()]
public class SequentalFX : MonoBehaviour
{

    ParticleSystem _system;
    ParticleSystemRenderer _renderer;
    ParticleSystem.Particle[] _particles;

    float _totalFrames = 0;
    float _totalFramesToPlay = 0;
    float _oneOverTotalFramesToPlay = 0;
    int[] _randomCounters;
    float[] _random;


    public int SequenceTextureRows = 0;
    public int SequenceTextureColumns = 0;
    public int StartFrame = 0;
    public int EndFrame = 0;
    public bool Looping = false;
    public bool Randomize = false;
    [Range(0, 25)]
    public float AnimationSpeed = 0;

    void Start()
    {
        _system = GetComponent<ParticleSystem>();
        _renderer = GetComponent<ParticleSystemRenderer>();
        _totalFrames = SequenceTextureRows * SequenceTextureColumns;
        // Example: a 4×4 grid has 16 frames; start 12 and end 3 wraps round to 16 − 12 + 3 = 7
        // frames, and start 2 with end 9 also gives 7.
        _totalFramesToPlay = (StartFrame <= EndFrame) ? (EndFrame - StartFrame) : (_totalFrames - StartFrame + EndFrame);
        _oneOverTotalFramesToPlay = 1f / _totalFramesToPlay;
    }


    void Update()
    {
        // Buffers grow to maxParticles and are then reused; a resize also resets every particle's
        // random state.
        if (_particles == null || _particles.Length < _system.maxParticles)
        {
            _particles = new ParticleSystem.Particle[_system.maxParticles];
            _randomCounters = new int[_system.maxParticles];
            _random = new float[_system.maxParticles];
        }
        int numParticlesAlive = _system.GetParticles(_particles);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            if (AnimationSpeed == 0)
            {
                // With speed zero, a particle draws its random value in the frame where its
                // remaining lifetime still equals its start lifetime.
                if (Mathf.Approximately(_particles[i].startLifetime, _particles[i].remainingLifetime))
                {
                    _random[i] = Random.value;
                }
            }
            else
            {
                // Otherwise the value is redrawn every 25 − AnimationSpeed counts per slot; speed
                // 20, for example, redraws every 5 frames.
                if (_randomCounters[i] >= (25 - AnimationSpeed))
                {
                    _random[i] = Random.value;
                    _randomCounters[i] = 0;
                }
                _randomCounters[i]++;
            }
            _particles[i].startColor = new Color((_particles[i].startLifetime - _particles[i].remainingLifetime) /
                                                 _particles[i].startLifetime, _random[i], 0);
        }

        // Because sharedMaterial is used, every renderer using this material receives these
        // values.
        _renderer.sharedMaterial.SetFloat("_Randomize", Randomize ? 1.0f : 0);
        _renderer.sharedMaterial.SetFloat("_Looping", Looping ? 1f : 0);
        _renderer.sharedMaterial.SetFloat("_Rows", SequenceTextureRows);
        _renderer.sharedMaterial.SetFloat("_Columns", SequenceTextureColumns);
        _renderer.sharedMaterial.SetFloat("_StartFrame", StartFrame);
        _renderer.sharedMaterial.SetFloat("_totalFramesToPlay", _totalFramesToPlay);
        _renderer.sharedMaterial.SetFloat("_AnimationSpeed", AnimationSpeed);

        _system.SetParticles(_particles, numParticlesAlive);
    }
}
