/*
 * Hides the assigned launcher aim element once at start and does nothing when none is assigned.
 */
using UnityEngine;

namespace GamePlay.BattleHUD.TargetLock
{
    public class LockerContoller : MonoBehaviour
    {
        [SerializeField] private RectTransform _launcherAim;

        private void Start()
        {
            if (_launcherAim != null)
            {
                _launcherAim.gameObject.SetActive(false);
            }
        }
    }
}
