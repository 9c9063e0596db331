/*
 * Moves its object to the last sibling every frame, so it is drawn above its siblings in the UI.
 */
using UnityEngine;

namespace UI.Screens.FightResultsPvp
{
    public class AlwaysOnTop : MonoBehaviour
    {
        private void Update()
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.transform.SetAsLastSibling();
            }
        }
    }
}
