/*
 * Stores a local position, rotation and scale and applies them to the transform on Apply, whatever
 * the leader flag. The editor context menu saves the current transform into the settings holder
 * through the base Save and is enabled only when CanSave allows it. Scale starts at one, so
 * settings that were never saved do not shrink the model to zero.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Transition
{
    public class TransitionBotSettings : TransitionSettingsBase<TransitionBotSettings>
    {
        [HideInInspector]
        [SerializeField]
        private Vector3 _localPosition;

        [HideInInspector]
        [SerializeField]
        private Quaternion _localRotation;

        [HideInInspector]
        [SerializeField]
        private Vector3 _localScale;

        public TransitionBotSettings()
        {
            _localScale = Vector3.one;
        }

        public override void Apply(bool isLeader)
        {
            transform.localPosition = _localPosition;
            transform.localRotation = _localRotation;
            transform.localScale = _localScale;
        }

        protected override void OnSave(TransitionBotSettings settingsHolder)
        {
            settingsHolder._localPosition = transform.localPosition;
            settingsHolder._localRotation = transform.localRotation;
            settingsHolder._localScale = transform.localScale;
        }

        [ContextMenu("SaveScaleAndPosition", true)]
        private bool CanSaveScaleAndPosition()
        {
            return CanSave();
        }
        [ContextMenu("SaveScaleAndPosition")]
        private void SaveScaleAndPosition()
        {
            Save();
        }
    }
}
