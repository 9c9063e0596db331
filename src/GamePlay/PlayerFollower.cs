/*
 * Keeps this object at the player unit's head every frame. When no player unit exists it resets to
 * its parent's origin.
 */
using UnityEngine;

namespace GamePlay
{
    public class PlayerFollower : MonoBehaviour
    {
        private Unit _playerUnit;

        private Unit GetPlayerUnit()
        {
            // A null lookup is not cached, so the search repeats each frame until a player unit
            // appears.
            return _playerUnit ?? (_playerUnit = Unit.GetPlayerUnit());
        }

        private void Update()
        {
            if (GetPlayerUnit() != null)
                transform.position = GetPlayerUnit().Head.position;
            else
                transform.localPosition = Vector3.zero;
        }
    }
}
