/*
 * Spawns effect prefabs attached to transforms. The constructor collects, once, the children of
 * the root that carry the given tag (the third argument is true). Each effect is queued through
 * EffectQueue with a callback that parents the spawned object to the attach point and zeroes its
 * local position and rotation. The three entry points take an explicit point, a list of settings,
 * or all collected points.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay
{
    public class EffectShower
    {
        private List<Transform> _attachPoints;

        public EffectShower(GameObject root, string attachPointTag)
        {
            // The list is built once, so tagged children added later are not included.
            _attachPoints = Utils.FindChildrenByTag(root.transform, attachPointTag, true);
        }

        public void ShowParticles(Transform attachPoint, GameObject[] effects)
        {
            foreach (var effect in effects)
            {
                EffectQueue.EnqueEffect(effect, x =>
                {
                    x.transform.SetParent(attachPoint);
                    x.transform.localPosition = Vector3.zero;
                    x.transform.localRotation = Quaternion.identity;
                });
            }
        }

        public void ShowParticles(EffectSettings[] effectSettings)
        {
            foreach (var settings in effectSettings)
            {
                ShowParticles(settings.AttachPoint, settings.Effects);
            }
        }

        public void ShowParticlesAtAttachPoints(GameObject[] effects)
        {
            // Each collected point gets its own spawn of every effect, so 3 points and 2 effects
            // queue 6 objects.
            foreach (var point in _attachPoints)
            {
                ShowParticles(point, effects);
            }
        }

        [Serializable]
        public class EffectSettings
        {
            public Transform AttachPoint;
            public GameObject[] Effects;
        }
    }
}
