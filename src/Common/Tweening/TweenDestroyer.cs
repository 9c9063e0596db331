/*
 * Collects tweens attached with Tween.AddTo. When its GameObject is destroyed, it disposes each
 * tween still running, which fires that tween's OnTerminate; finished tweens are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.Tweening
{
    public class TweenDestroyer : MonoBehaviour
    {
        private List<Tween> _tweens = new List<Tween>();

        public void Add(Tween tween)
        {
            _tweens.Add(tween);
        }

        public void Remove(Tween tween)
        {
            _tweens.Remove(tween);
        }

        private void OnDestroy()
        {
            foreach (var tween in _tweens)
            {
                if (tween.IsRunning)
                {
                    tween.Dispose();
                }
            }
        }
    }
}
