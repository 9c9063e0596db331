/*
 * Abstract settings components that apply themselves differently for a leader or a non-leader. The
 * generic form ties the settings to a component type T, and its CanSave is true only when
 * PrefabPath is set and non-empty.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Transition
{
    public abstract class TransitionSettingsBase : MonoBehaviour
    {
        public string PrefabPath { protected get; set; }

        public abstract void Apply(bool isLeader);
    }

    public abstract class TransitionSettingsBase<T> : TransitionSettingsBase where T : Component
    {
        protected abstract void OnSave(T settingsHolder);

        protected bool CanSave()
        {
            return !string.IsNullOrEmpty(PrefabPath);
        }

        protected void Save()
        {
            Save(PrefabPath);
        }

        private void Save(string prefabPath)
        {
        }

        private void Save(GameObject prefab)
        {
        }
    }
}
