/*
 * Once at Start, passes this object's negated world height to a named float on the emitter's
 * material.
 */
using UnityEngine;

public class SetPlaneMask : MonoBehaviour {

    [SerializeField] GameObject _emmiter;
    [SerializeField] string _variableName;

    // Use this for initialization
    void Start () {
        Vector3 pos = this.transform.position;
        _emmiter.GetComponent<Renderer>().material.SetFloat(_variableName, - pos.y);
    }
}
