/*
 * Scene component that hands out the ActionBase each subclass configures.
 */
using UnityEngine;

namespace Network.AI {
    public abstract class ActionDescription : MonoBehaviour {

        public abstract ActionBase GetAction();

    }
}
