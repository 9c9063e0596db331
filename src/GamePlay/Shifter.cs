/*
 * Nudges the object once, at Start, by a random offset of up to Range on each axis independently;
 * a Range of 0 leaves it in place.
 */
using UnityEngine;

namespace GamePlay
{
    public class Shifter : MonoBehaviour
    {
        public float Range;

        public void Start()
        {
            transform.position += new Vector3(
                UnityEngine.Random.Range(-Range, Range),
                UnityEngine.Random.Range(-Range, Range),
                UnityEngine.Random.Range(-Range, Range));
        }
    }
}
