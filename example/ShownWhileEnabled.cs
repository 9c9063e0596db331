// The engine's part of the animator that shows a part (a banner's button) while its owner runs and hides it once it stops.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class ShownWhileEnabled : MonoBehaviour
    {
        public Behaviour Owner;

        private void Update()
        {
            GetComponent<Button>().enabled = Owner.enabled;
        }
    }
}
