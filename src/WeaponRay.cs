/*
 * Draws a stretched beam effect from an origin transform to an end point and lays a row of ground
 * effects along it. On the player path (Init with a ray distance), the beam follows the unit's
 * right hand and aim ray every frame. On the remote path (Init with origin, target and delay), it
 * appears after a delay, and its end point is set by ForceSetPosition or moved smoothly by
 * UpdateEndPosition. Showing the beam publishes a camera-shake start with its amplitude, and
 * disabling it publishes the end.
 */
using System.Collections;
using System.Collections.Generic;
using ImageEffects;
using Network;
using ServerSide.Time;
using UnityEngine;

public partial class WeaponRay : MonoBehaviour, IWeaponLaser
{
    private Vector3 _endPoint;
    private Vector3 _startPoint;

    public const string EVENT_START_SHAKE_CAMERA = "WeaponRay.startShakeCamera";
    public const string EVENT_END_SHAKE_CAMERA   = "WeaponRay.endShakeCamera";

    private const float MAX_DISTANCE_TO_TERRAIN = 30f;
    private const float ADDITIONAL_RAY_LENGTH   = 5f;

    private Transform _origin;

    [SerializeField] private GameObject _fx;
    public GameObject Fx { get { return _fx; } }
    [SerializeField] private TerrainEffect _terrainFx;
    [SerializeField] private float _heightOffset;
    /// <summary>
    /// Terrain probes start this far above each beam point, so the downward ray begins above the
    /// ground.
    /// </summary>
    private Vector3 _upHeightOffset = new Vector3(0, 10, 0);
    [SerializeField] private float _shakeCameraAmplitude = 1f;

    /// <summary>
    /// Effects are reused by index across shows; the list grows only when a longer beam needs more
    /// instances, and all entries are destroyed with the component.
    /// </summary>
    private readonly List<GameObject> _terrainFxPool = new List<GameObject>();
    private Unit _unit;
    private float _rayDistance;
    private BloomEffectAnimation _bloomEffect;

    public void Awake()
    {
        _bloomEffect = GetComponent<BloomEffectAnimation>();
    }

    /// <summary>
    /// Does nothing; the overloads below do the setup.
    /// </summary>
    public void Init(Unit unit)
    {
    }
    
    public void Init(Unit unit, float rayDistance)
    {
        _rayDistance = rayDistance;
        _unit = unit;
        _origin = unit.RightHand;
        // The end point lies rayDistance along the unit's aim ray: origin (0,1,0), direction
        // (0,0,1) and distance 20 give (0,1,20).
        _endPoint = unit.TargetRay.origin + unit.TargetRay.direction * rayDistance;
        StartCoroutine(DelayShow(0));
    }

    public void Init(Transform origin, Unit target, float delay)
    {
        _origin = origin;
        _endPoint = target.transform.position + new Vector3(0, _heightOffset);
        StartCoroutine(DelayShow(delay));
    }

    private IEnumerator DelayShow(float delay)
    {
        // The effect stays hidden during the delay and is shown only after being placed at its new
        // position.
        Fx.SetActive(false);
        yield return new WaitForSeconds(delay);
        Fx.SetActive(true);
        UpdateRayPosition();
        // Terrain effects are optional and are laid only when a prefab is assigned.
        if(_terrainFx.Fx != null)
        {
            ShowTerrainEffect(_origin.position, _endPoint);
        }
        CommandsStreams.Main.OnNext(EVENT_START_SHAKE_CAMERA, _shakeCameraAmplitude);
    }

    private void OnDisable()
    {
        foreach (var pool in _terrainFxPool)
        {
            pool.SetActive(false);
        }
        
        CommandsStreams.Main.OnNext(EVENT_END_SHAKE_CAMERA);
    }

    private void OnDestroy()
    {
        foreach (var pool in _terrainFxPool)
        {
            Destroy(pool);
        }
        _terrainFxPool.Clear();
    }

    private void ShowTerrainEffect(Vector3 start, Vector3 end)
    {
        var distance = Vector3.Distance(start, end);
        // One effect is placed per Length of beam, rounded up: a distance of 12 with Length 5
        // gives 3 effects, at 0, 5 and 10 along the beam.
        var effectCount = Mathf.CeilToInt(distance / _terrainFx.Length);
        var direction = (end - start).normalized;
        var ray = new Ray(start, Vector3.down);
        for (var i = 0; i < effectCount; ++i)
        {
            var effect = GetFromPoolTerrainEffect(i);

            //set local position in Ray
            var effectPosition = start + direction * i * _terrainFx.Length;
            ray.origin = effectPosition + _upHeightOffset;
            // Unparenting keeps the effects where they land on the terrain while the beam
            // transform moves.
            effect.transform.parent = null;
            effect.SetActive(true);
            effect.GetComponentInChildren<ParticleSystem>(true).Play(true);

            //searching terrain point
            var hit = TerrainContainer.RayCastInTerrain(ray, MAX_DISTANCE_TO_TERRAIN);
            // Effects whose downward ray finds no terrain within 30 units are hidden instead of
            // placed.
            if (hit.HasValue)
            {
                effect.transform.position = hit.Value.point;
                effect.transform.LookAt(end);
            }
            else
            {
                Debug.LogWarning("Cant find point on terrain");
		        effect.SetActive(false);
            }
	    }
    }

    private GameObject GetFromPoolTerrainEffect(int effectIndexFromPool)
    {
        GameObject effect;
        if (_terrainFxPool.Count > effectIndexFromPool)
        {
            effect = _terrainFxPool[effectIndexFromPool];
        }
        else
        {
            effect = Instantiate(_terrainFx.Fx);
            _terrainFxPool.Add(effect);
        }

        return effect;
    }

    private void Update()
    {
        // Only the local player's beam tracks the hand and aim here; other beams change their end
        // point only through ForceSetPosition or UpdateEndPosition. Every beam is re-placed each
        // frame because its origin transform can move.
        if (_unit != null && _unit.IsPlayer)
        {
            UpdateOrigin();
            UpdateEndPoint();
        }
        UpdateRayPosition();
    }

    public void ForceSetPosition(Vector3 endPosition)
    {
        // Player beams take their end point from Update, so end points supplied from outside are
        // ignored.
        if (_unit.IsPlayer)
            return;

        UpdateOrigin();
        _endPoint = endPosition;
    }

    public void UpdateEndPosition(Vector3 endPosition)
    {
        if (_unit.IsPlayer)
            return;

        UpdateOrigin();
        // This also cancels a running FollowEndPoint and any DelayShow that is still waiting.
        StopAllCoroutines();

        if (isActiveAndEnabled)
        {
            StartCoroutine(FollowEndPoint(0.3f, endPosition));
        }
    }

    private void UpdateOrigin()
    {
        if (_unit != null)
        {
            _origin = _unit.RightHand;
        }
    }

    private void UpdateEndPoint()
    {
        if (_unit != null)
        {
            _endPoint = _unit.TargetRay.origin + _unit.TargetRay.direction * _rayDistance;
        }
    }

    /// <summary>
    /// Moves linearly from the current end point to the target over the given duration; with 0.3 s
    /// it is halfway at 0.15 s. The final assignment sets the target exactly.
    /// </summary>
    private IEnumerator FollowEndPoint(float duration, Vector3 endPoint)
    {
        float currentTime = 0;
        Vector3 start = _endPoint;
        while (currentTime < duration)
        {
            currentTime += GameTime.DeltaTime;
            _endPoint = Vector3.Lerp(start, endPoint, currentTime / duration);
            yield return null;
        }

        _endPoint = endPoint;
    }

    private void UpdateRayPosition()
    {
        _startPoint = _origin.position;
        var length = (_endPoint - _startPoint).magnitude;
        var trans = transform;
        trans.position = _startPoint;
        trans.LookAt(_endPoint);        
        // The beam's depth scale is the distance plus 5, so a 20-unit gap scales z to 25; x and y
        // are kept.
        Fx.transform.localScale = new Vector3(Fx.transform.localScale.x, Fx.transform.localScale.y, length + ADDITIONAL_RAY_LENGTH);
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
        // The bloom is animated only when the beam is turned on, not when it is turned off.
        if (_bloomEffect != null && isActive)
        {
            _bloomEffect.Activate();
        }
    }

    /// <summary>
    /// Only true has an effect; passing false leaves the beam as it is.
    /// </summary>
    public void SetFreezeState(bool freezed)
    {
        //for other player when we freeze them
        if (freezed)
        {
            gameObject.SetActive(false);
            Fx.SetActive(false);
        }
    }

    [System.Serializable]
    public class TerrainEffect
    {
        /// <summary>
        /// The spacing between consecutive terrain effects along the beam, which also sets how many
        /// are laid.
        /// </summary>
        public float Length;
        public GameObject Fx;
    }
}
