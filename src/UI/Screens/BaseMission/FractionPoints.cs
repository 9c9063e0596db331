/*
 * Serializable pairing of an integer id with a prefab, set in the inspector.
 */
using System;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class FractionPoints
    {
        public int Id;
        public GameObject Prefab;
    }
}
