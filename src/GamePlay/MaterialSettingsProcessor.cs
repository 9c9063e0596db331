/*
 * Replaces a renderer's materials as a TargetMaterialsSettings describes and applies the property
 * rules. A null renderer is logged and skipped. A non-empty SimpleMaterials array is assigned as
 * it is. Otherwise each entry's NewMaterial is instantiated, the new array is put on the renderer,
 * and each property is then kept, copied from the old material at the same index, or animated by a
 * coroutine on the given holder. Only this last path announces the resulting materials on the
 * light stream.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay
{
    public class MaterialSettingsProcessor
    {
        public void Process(MonoBehaviour coroutineHolder, TargetMaterialsSettings[] materialsSettings)
        {
            foreach (var targetMaterialsSettings in materialsSettings)
            {
                Process(coroutineHolder, targetMaterialsSettings);
            }
        }

        public void Process(MonoBehaviour coroutineHolder, TargetMaterialsSettings materialSettings)
        {
            var renderer = materialSettings.Renderer;
            if (renderer == null)
            {
                Debug.Log("Effect trigger renderer is null " + coroutineHolder.name, coroutineHolder);
                return;
            }

            // SimpleMaterials takes priority: no property rules run and the light stream gets no
            // notification.
            if (materialSettings.SimpleMaterials.Length > 0)
            {
                renderer.materials = materialSettings.SimpleMaterials;
                return;
            }

            var settingsMaterials = materialSettings.Materials;
            // The old materials are read before replacement so TakePrevious can copy from them;
            // entry i is paired with old material i, so the renderer needs at least as many
            // materials as there are entries.
            var rendererMaterials = materialSettings.Renderer.materials;
            var newMaterials = new Material[settingsMaterials.Length];
            for (int i = 0; i < newMaterials.Length; i++)
            {
                // A failed instantiation is logged, and its slot stays null in the assigned array.
                try
                {
                    newMaterials[i] = GameObject.Instantiate(settingsMaterials[i].NewMaterial);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception.Message + " " + settingsMaterials[i] + " " + i + " " + renderer.gameObject.name + " " +
                                   materialSettings, renderer.gameObject);
                }
            }

            renderer.materials = newMaterials;

            for (int materialIndex = 0; materialIndex < settingsMaterials.Length; materialIndex++)
            {
                var materialSetting = settingsMaterials[materialIndex];
                var sourceMaterial = rendererMaterials[materialIndex];
                // The destination is the material now on the renderer at the same index, after the
                // new array has been assigned.
                var destinationMaterial = renderer.materials[materialIndex];

                foreach (var property in materialSetting.Properties)
                {
                    switch (property.Action)
                    {
                        case MaterialSettings.MaterialPropertySettings.ActionType.TakeNew:
                            // TakeNew needs no work, because the instantiated material already
                            // holds its own value.
                            break;
                        case MaterialSettings.MaterialPropertySettings.ActionType.TakePrevious:
                            CopyProperty(property.Type, property.Property, sourceMaterial, destinationMaterial);
                            break;
                        case MaterialSettings.MaterialPropertySettings.ActionType.Animate:
                            // The animation runs on the holder, so it stops if the holder's
                            // coroutines are stopped.
                            coroutineHolder.StartCoroutine(
                                AnimateMaterialProperty(destinationMaterial, property.Property,
                                    property.AnimationCurve));
                            break;
                        default:
                            // An unknown action throws, which stops the remaining materials and
                            // skips the light notification.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            CommandsStreams.Main.OnNext("SendMaterialsToLight.addMaterials", renderer.materials.ToList());
        }

        /// <summary>
        /// Time advances by game delta before each sample, so the first sample comes after one
        /// frame and the last can pass the end: with a duration of 1 and steps of 0.4 it samples at
        /// 0.4, 0.8 and 1.2. A duration of 0 leaves the property untouched.
        /// </summary>
        private IEnumerator AnimateMaterialProperty(Material material, string propertyName, AnimationCurve curve)
        {
            var duration = Utils.GetDuration(curve);
            var currentTime = 0F;
            while (currentTime < duration)
            {
                currentTime += ServerSide.Time.GameTime.DeltaTime;
                var value = curve.Evaluate(currentTime);
                material.SetFloat(propertyName, value);
                yield return null;
            }
        }

        private void CopyProperty(
            MaterialSettings.MaterialPropertySettings.PropertyType type, 
            string name,
            Material source, 
            Material destination)
        {
            // A property the new material lacks is skipped without a message.
            if (!destination.HasProperty(name))
                return;
            
            switch (type)
            {
                case MaterialSettings.MaterialPropertySettings.PropertyType.Color:
                    destination.SetColor(name, source.GetColor(name));
                    break;
                case MaterialSettings.MaterialPropertySettings.PropertyType.Vector:
                    destination.SetVector(name, source.GetVector(name));
                    break;
                case MaterialSettings.MaterialPropertySettings.PropertyType.Float:
                case MaterialSettings.MaterialPropertySettings.PropertyType.Range:
                    destination.SetFloat(name, source.GetFloat(name));
                    break;
                case MaterialSettings.MaterialPropertySettings.PropertyType.TexEnv:
                    destination.SetTexture(name, source.GetTexture(name));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(type.ToString(),type,null);
            }
        }
    }
}
