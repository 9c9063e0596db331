/*
 * Hides its own GameObject on Start and does nothing else.
 */
using UnityEngine;

namespace GamePlay.BattleHUD
{
    [System.Obsolete]
    public class AimCameraView : MonoBehaviour
    {
        public void Start()
        {
            gameObject.SetActive(false);
        }
    }


}
