/*
 * Drives a float on each blade's material from timeCurve over the time since Start, and spawns an
 * optional effect prefab at fxPositionObject.
 */
using UnityEngine;

public class HelicopterEvolutionController : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve timeCurve;
    private float timeCurveDuration = 0.0f;

    private float curTime = 0.0f;

    [SerializeField]
    private GameObject[] blades;

    [SerializeField]
    private string materialParamName;

    [SerializeField]
    private GameObject fxPrefab;
    [SerializeField]
    private GameObject fxPositionObject;

    // Use this for initialization
    void Start()
    {
        // Needs at least one key; a zero duration is replaced by a tiny value.
        timeCurveDuration = timeCurve.keys[timeCurve.length - 1].time;

        if (timeCurveDuration == 0)
            timeCurveDuration = 0.00001f;

        if (fxPrefab != null)
        {
            // fxPositionObject must be set whenever fxPrefab is.
            Instantiate(fxPrefab, fxPositionObject.transform.position, new Quaternion());
        }

    }

    // Update is called once per frame
    void Update()
    {
        // curTime keeps growing, so past the last key the value follows the curve's wrap mode.
        curTime += Time.deltaTime;

        if (blades != null)
        {
            foreach (GameObject goblade in blades)
            {
                var meshRenderer = goblade.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    // Reading .material gives this renderer its own material instance, so only
                    // these blades change.
                    var mat = meshRenderer.material;
                    if (mat != null && mat.HasProperty(materialParamName))
                    {
                        mat.SetFloat(materialParamName, timeCurve.Evaluate(curTime));
                    }
                }
            }
        }
    }
}
