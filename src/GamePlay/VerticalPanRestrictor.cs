/*
 * Holds the vertical limits VerticalPan applies at full zoom.
 */
using UnityEngine;

namespace GamePlay
{
    public class VerticalPanRestrictor : MonoBehaviour
    {
        public float YMin;
        public float YMax;
    }
}
