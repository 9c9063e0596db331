/*
 * Deactivates its game object on Awake when the running platform matches the one chosen in the
 * inspector.
 */
using UnityEngine;

namespace Tools
{
    public class DisableOnPlatform : MonoBehaviour
    {
        [SerializeField] private PlatformE Platform;

        private void Awake()
        {
            if (Platform == GetPlatform())
            {
                gameObject.SetActive(false);
            }
        }

        private static PlatformE GetPlatform()
        {
            // The editor is checked first, so it wins over the build target; anything not editor,
            // standalone or iOS counts as Android.
            if (Device.IsEditor())
            {
                return PlatformE.Editor;
            }
            if (Device.IsStandalone())
            {
                return PlatformE.Standalone;
            }
            if (Device.IsIos())
            {
                return PlatformE.Ios;
            }
            return PlatformE.Android;
        }

        public enum PlatformE
        {
            Editor,
            Standalone,
            Ios,
            Android
        }
    }
}
