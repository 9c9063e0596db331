/*
 * Each frame moves its object to the position of a PositionHolder of the chosen type found under a
 * configured parent, optionally keeping its own height. The holder is searched for every frame
 * until one is found, then its GameObject is cached. If that object is destroyed, Unity's null
 * comparison makes the search run again.
 */
using UnityEngine;

namespace UI
{
    public class ObjectFollower : MonoBehaviour
    {
        [SerializeField]
        private bool _freezeY;

        [SerializeField]
        private PositionHolder.PositionType _followingPositionType;

        [SerializeField]
        private GameObject _followingObjectParent;

        private GameObject _followingObject;

        private void Update()
        {
            if (_followingObject == null)
            {
                // get PositionHolder
                var positionHolder = GetPositionHolder();
                if (positionHolder==null)
                {
                    // With no matching holder yet, the object stays where it is this frame and the
                    // search repeats next frame.
                    return;
                }
                _followingObject = positionHolder.gameObject;
            }

            var position = transform.position;
            var followingPosition = _followingObject.transform.position;
            if (_freezeY)
            {
                // Keeps this object's current height and follows only x and z.
                followingPosition.y = position.y;
            }

            transform.position = followingPosition;
        }

        private PositionHolder GetPositionHolder()
        {
            // Searches the parent and its active descendants in hierarchy order. The first holder
            // whose type matches wins, and null is returned when none matches.
            var holders = _followingObjectParent.GetComponentsInChildren<PositionHolder>();
             // find by type
            foreach (var holder in holders)
            {
                if (holder.Type==_followingPositionType)
                {
                    return holder;
                }
            }

            return null;
        }
    }
}
