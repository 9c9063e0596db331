/*
 * When the configured event name arrives, takes one effect instance per valid pair from the shared
 * pool and places it at that pair's root. Pairs missing a prefab or root are skipped, and a null
 * list or a different event name does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay
{
    public class AnimatorEventEffect : MonoBehaviour
    {
        [SerializeField]
        private string _eventName;

        [SerializeField]
        private List<Pair> _effects;

        public void EventHandler(string evenName)
        {
            if (_eventName != evenName 
                || _effects == null)
            {
                return;
            }
            for (int i = 0; i < _effects.Count; i++)
            {
                Pair pair = _effects[i];

                if (pair.EffectPrefab == null 
                    || pair.Root == null)
                {
                    continue;
                }

                Transform tr = Singleton<SharedPool>.Instance.GetEffect(pair.EffectPrefab).transform;
                // Parents the effect to the root's topmost transform rather than the root itself.
                // It then copies the root's world position and rotation and its local scale.
                tr.SetParent(pair.Root.root, false);
                tr.position = pair.Root.position;
                tr.rotation = pair.Root.rotation;
                tr.localScale = pair.Root.localScale;
            }
        }

        [System.Serializable]
        public class Pair
        {
            public GameObject EffectPrefab;
            public Transform Root;
        }
    }
}
