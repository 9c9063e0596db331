/*
 * Reacts to named animation events on clients by running every configured action whose event name
 * matches. The actions toggle objects or their particle systems, swap renderer materials, tween
 * object scales and set material properties. Each kind of action lives in a serialized array
 * matched by string equality, so one event can trigger several entries in each list. The lists are
 * handled in a fixed order: activations, materials, scales, then properties. Scale and curve
 * actions run as coroutines advanced each frame by game time. OnDeath undoes the activation
 * entries that are flagged for it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using ServerSide.Time;

using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;

namespace GamePlay
{
    [RequireComponent(typeof(Animator))]
    public partial class AnimatorEventActivator : MonoBehaviour, IMecanimEventReceiver
    {
        [SerializeField]
        private ActivatedObject[] _activatedObjects;

        [SerializeField]
        private ChangeMaterialSettings[] _changeMaterials = new ChangeMaterialSettings[0];

        [SerializeField]
        private SetMaterialPropertySettings[] _setPropertyActions = new SetMaterialPropertySettings[0];

        [SerializeField]
        private ChangeObjectsScale[] _changeObjectsScale = new ChangeObjectsScale[0];

        /// <summary>
        /// Does nothing while a network server is active in this process, so these visual effects
        /// run only on clients.
        /// </summary>
        public void EventHandler(string eventName)
        {
            if (NetworkServer.active)
            {
                return;
            }

            OnReceiveEvent(eventName);
        }

        /// <summary>
        /// Walks every activation entry regardless of event name; entries with DeactivateOnDeath
        /// off are left as they are.
        /// </summary>
        public void OnDeath()
        {
            foreach (ActivatedObject activatedObject in _activatedObjects)
            {
                Deactivate(activatedObject);
            }
        }

        private void OnReceiveEvent(string eventName)
        {
            foreach (ActivatedObject activatedObject in _activatedObjects)
            {
                if (eventName != activatedObject.EventName)
                {
                    continue;
                }

                Handle(activatedObject);
            }

            foreach (ChangeMaterialSettings changeMaterial in _changeMaterials)
            {
                if (eventName != changeMaterial.EventName)
                {
                    continue;
                }

                ChangeMaterial(changeMaterial);
            }

            foreach (var objectScaleSettings in _changeObjectsScale)
            {
                if (eventName != objectScaleSettings.EventName)
                {
                    continue;
                }

                ChangeObjectScale(objectScaleSettings);
            }

            foreach (SetMaterialPropertySettings setMaterialPropertySettingse in _setPropertyActions)
            {
                if (setMaterialPropertySettingse.EventTrigger != eventName)
                {
                    continue;
                }

                SetMaterialPropery(setMaterialPropertySettingse);
            }
        }

        /// <summary>
        /// An empty object list logs an error and does nothing. Otherwise each object gets its own
        /// coroutine, so all of them scale in parallel.
        /// </summary>
        private void ChangeObjectScale(ChangeObjectsScale settings)
        {
            if (settings.Objects.Count == 0)
            {
                Debug.LogError(Assets.Scripts.Common.Utils.F("Objects list is empty, check ChangeObjectsScale in AnimatorEventActivator on {0}", gameObject.name), gameObject);
                return;
            }

            foreach (var go in settings.Objects)
            {
                StartCoroutine(ChangeScaleWithSettings(go, settings));
            }
        }

        /// <summary>
        /// Interpolates linearly from the scale captured at the start to the target over Duration
        /// seconds of game time, then sets the target exactly so the final value is precise.
        /// Example: Duration 0.5 and 0.1 s elapsed give t = 0.2. A Duration of zero or less skips
        /// the loop and snaps straight to Scale.
        /// </summary>
        private IEnumerator ChangeScaleWithSettings(GameObject go, ChangeObjectsScale settings)
        {
            var initialScale = go.transform.localScale;
            float timer = 0;

            while (timer < settings.Duration)
            {
                go.transform.localScale = Vector3.Lerp(initialScale, settings.Scale, (timer / settings.Duration));
                timer += GameTime.DeltaTime;
                yield return null;
            }
            go.transform.localScale = settings.Scale;

        }

        private void ChangeMaterial(ChangeMaterialSettings settings)
        {
            if (settings.Object == null)
            {
                Debug.LogError(Assets.Scripts.Common.Utils.F("Renderer is null, check _changeMaterials in AnimatorEventActivator on {0}", gameObject.name), gameObject);
                return;
            }

            // Renderer.materials returns an array that takes effect only once it is assigned back,
            // which happens at the end.
            var materials = settings.Object.materials;

            // True when the renderer has at least two material slots.
            var singleMaterialCount = materials.Length >= 2;
            var setSubMaterials = settings.SubMaterials != null && settings.SubMaterials.Length > 0;
            // With several slots and sub-materials given, slot 0 gets Material and slot i gets
            // SubMaterials[i-1]. The last sub-material repeats for any slots beyond the list.
            // Example: 4 slots and 2 sub-materials give Material, Sub0, Sub1, Sub1.
            if (singleMaterialCount && setSubMaterials)
            {
                materials[0] = settings.Material;

                var defaultSubMaterial = settings.SubMaterials.Last();
                for (int i = 1; i < materials.Length; i++)
                {
                    var subMtIndex = i - 1;
                    if (subMtIndex < settings.SubMaterials.Length)
                    {
                        materials[i] = settings.SubMaterials[subMtIndex];
                    }
                    else
                    {
                        materials[i] = defaultSubMaterial;
                    }
                }
            }
            else
            {
                // Otherwise every slot, including a lone one, gets Material.
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = settings.Material;
                }
            }
            settings.Object.materials = materials;
        }

        private void SetMaterialPropery(SetMaterialPropertySettings settings)
        {
            var go = settings.GameObject;
            if (go == null)
            {
                Debug.LogError(Assets.Scripts.Common.Utils.F("GameObject null, Check _setPropertyActions in AnimatorEventActivator on {0}", gameObject.name), gameObject);
                return;
            }
            // Renderer.materials yields this renderer's own material instances, so the change does
            // not touch the shared material asset.
            var material = go.GetComponent<Renderer>().materials[settings.MaterialIndex];

            switch (settings.PropertyType)
            {
                case SetMaterialPropertySettings.MaterialPropertyType.Int:
                    {
                        material.SetInt(settings.PropertyName, settings.IntValue);
                        break;
                    }
                case SetMaterialPropertySettings.MaterialPropertyType.Float:
                    {
                        material.SetFloat(settings.PropertyName, settings.FloatValue);
                        break;
                    }
                case SetMaterialPropertySettings.MaterialPropertyType.Vector4:
                    {
                        material.SetVector(settings.PropertyName, settings.Vector4Value);
                        break;
                    }
                case SetMaterialPropertySettings.MaterialPropertyType.Curve:
                    {
                        // The curve is played over time by a coroutine; the other types are set
                        // once.
                        StartCoroutine(SetValueFromCurve(material, settings.PropertyName, settings.Curve));
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the curve's value each frame from time 0 up to its last key's time, advancing by
        /// game time, then writes the value at the end time so the final frame is exact. Example: a
        /// last key at 2 s gives about 2 s of updates.
        /// </summary>
        private IEnumerator SetValueFromCurve(Material material, string propertyName, AnimationCurve curve)
        {
            var keys = curve.keys;
            var duration = keys[curve.length - 1].time;
            var currentTime = 0f;
            while (currentTime < duration)
            {
                material.SetFloat(propertyName, curve.Evaluate(currentTime));
                currentTime += GameTime.DeltaTime;
                yield return null;
            }
            material.SetFloat(propertyName, curve.Evaluate(duration));
        }

        private void Deactivate(ActivatedObject activatedObject)
        {
            if (activatedObject.DeactivateOnDeath)
            {
                foreach (GameObject go in activatedObject.Objects)
                {
                    Deactivate(go, activatedObject.State);
                }
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private void Deactivate(GameObject go, ActivateState state)
        {
            if (go == null)
            {
                return;
            }

            if (state == ActivateState.StartParticles || state == ActivateState.StopParticles)
            {
                StopParticles(go);
            }
            else
            {
                go.SetActive(false);
            }
        }

        private void Handle(ActivatedObject activatedObject)
        {
            foreach (GameObject go in activatedObject.Objects)
            {
                Activate(go, activatedObject.State);
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private void Activate(GameObject go, ActivateState state)
        {
            if (go == null)
            {
                return;
            }

            if (state == ActivateState.StartParticles)
            {
                StartParticles(go);
            }
            else if (state == ActivateState.StopParticles)
            {
                StopParticles(go);
            }
            else
            {
                // Together these two calls leave the object as it was, except that Enable turns it
                // on and Disable turns it off. Example: an inactive object with Enable becomes
                // active in the first call and stays active in the second.
                go.SetActive(go.activeSelf || state == ActivateState.Enable);
                go.SetActive(go.activeSelf && !(state == ActivateState.Disable));
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private void StartParticles(GameObject go)
        {
            // Without the includeInactive flag, particle systems on inactive children are not
            // found.
            var particles = go.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in particles)
            {
                ps.Play();
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private void StopParticles(GameObject go)
        {
            var particles = go.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in particles)
            {
                ps.Stop();
            }
        }

        /// <summary>
        /// Maps one event name to a set of objects and the state to apply to them.
        /// DeactivateOnDeath defaults to true, so OnDeath resets the entry unless it is turned off.
        /// </summary>
        [System.Serializable]
        public class ActivatedObject
        {
            public string EventName;
            public GameObject[] Objects;
            public ActivateState State;
            public bool DeactivateOnDeath = true;
        }

        [System.Serializable]
        public class ChangeMaterialSettings
        {
            public string EventName;
            public Renderer Object;
            [NotNull]
            public Material Material;
            /// <summary>
            /// May be null or empty, in which case every slot receives Material.
            /// </summary>
            [CanBeNull]
            public Material[] SubMaterials;
        }

        [System.Serializable]
        public partial class ChangeObjectsScale
        {
            /// <summary>
            /// Duration is in game-time seconds and Scale defaults to one.
            /// </summary>
            public string EventName;
            public List<GameObject> Objects;
            public float Duration;
            public Vector3 Scale = Vector3.one;
        }

        /// <summary>
        /// Enable and Disable change the objects' active flag; the particle states act only on
        /// particle systems and leave activation unchanged.
        /// </summary>
        public enum ActivateState
        {
            Enable,
            Disable,
            StartParticles,
            StopParticles
        }
    }
}
