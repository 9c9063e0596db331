using UnityEngine;

namespace UI
{
    /// <summary>
    /// Marks a point of a model that an ObjectFollower of the same type follows.
    /// </summary>
    public class PositionHolder : MonoBehaviour
    {
        public enum PositionType
        {
            Head,
            Body,
            Weapon
        }

        public PositionType Type;
    }
}
