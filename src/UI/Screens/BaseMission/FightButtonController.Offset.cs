/*
 * Adds a serialized offset vector to the partial class, set in the Inspector.
 */
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public partial class FightButtonController
    {
        [SerializeField] private Vector3 _offset;
    }
}
