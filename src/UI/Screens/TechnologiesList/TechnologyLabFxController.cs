/*
 * Switches two groups of scene objects between a researching look and a default look, with each
 * call activating one group and deactivating the other. Null arrays and null entries are skipped.
 * The class is serializable, so both groups are filled in the inspector of the component that
 * holds it.
 */
using System;
using UnityEngine;

namespace UI.Screens.TechnologiesList
{
    [Serializable]
    public class TechnologyLabFxController
    {
        [SerializeField]
        private GameObject[] researchingEffects;

        [SerializeField]
        private GameObject[] defaultEffects;

        public void EnableResearchEffect()
        {
            ToggleActiveState(researchingEffects, true);
            ToggleActiveState(defaultEffects, false);
        }

        public void EnableDefaultEffect()
        {
            ToggleActiveState(researchingEffects, false);
            ToggleActiveState(defaultEffects, true);
        }

        private void ToggleActiveState(GameObject[] gameObjects, bool isActive)
        {
            if (gameObjects == null)
            {
                return;
            }
            foreach (var gameObject in gameObjects)
            {
                if (gameObject != null)
                {
                    gameObject.SetActive(isActive);
                }
            }
        }
    }
}
