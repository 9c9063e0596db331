/*
 * Holds an inspector-assigned array of PlatzSlot components and has no behaviour of its own.
 */
using UnityEngine;

namespace UI.Polygon.Platz
{
    public class PlatzLine : MonoBehaviour
    {
        public PlatzSlot[] PlatzSlots;
    }
}
