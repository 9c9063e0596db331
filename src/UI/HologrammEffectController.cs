/*
 * Switches every renderer under a given object to a hologram material and back, and shows or hides
 * a separate effect object along with it. Each renderer's original material is stored in a
 * dictionary the first time it is switched, so repeated switches don't overwrite it with the
 * hologram material. Switching back restores only renderers found in that dictionary.
 * OnDestroyBlake forgets all stored materials and hides the effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class HologrammEffectController
    {
        private Material _hologramMaterial;
        private GameObject _effect;
        private Dictionary<Renderer, Material> _defaultMaterials = new Dictionary<Renderer, Material>();

        public HologrammEffectController(GameObject effect, Material hologramMaterial)
        {
            _effect = effect;
            _hologramMaterial = hologramMaterial;
        }

        public void SetHologramMode(bool state, GameObject gameObject)
        {
            _effect.SetActive(state);
            if (state)
            {
                SetHologramMaterials(gameObject);
            }
            else
            {
                SetDefaultMaterials(gameObject);
            }
        }

        private void SetHologramMaterials(GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var item in renderers)
            {
                if (!_defaultMaterials.ContainsKey(item))
                {
                    _defaultMaterials[item] = item.material;
                }

                item.material = _hologramMaterial;
            }
        }

        private void SetDefaultMaterials(GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var item in renderers)
            {
                if (_defaultMaterials.ContainsKey(item))
                {
                    item.material = _defaultMaterials[item];
                }
            }
        }


        /// <summary>
        /// After this, renderers still showing the hologram material can no longer be restored
        /// through SetDefaultMaterials.
        /// </summary>
        public void OnDestroyBlake()
        {
            _defaultMaterials.Clear();
            _effect.SetActive(false);
        }
    }
}
