// The engine's part of the splash screen's animator: unless "NoAnimation" is set, its intro clip plays for a
// second and ends with the "SplashScreenReady" event, sent to the object's EventHandler.
using System.Collections;
using UnityEngine;

namespace Example
{
    public class SplashAnimation : MonoBehaviour
    {
        private const float ClipLength = 1f;

        private void OnEnable()
        {
            StartCoroutine(Play());
        }

        private IEnumerator Play()
        {
            var animator = GetComponent<Animator>();
            float time = 0f;
            while (time < ClipLength)
            {
                yield return null;
                time = animator.GetBool("NoAnimation") ? 0f : time + Time.deltaTime;
            }
            SendMessage("EventHandler", "SplashScreenReady");
        }
    }
}
