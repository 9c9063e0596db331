/*
 * Stores a list of placeholder poses keyed by loader id. Apply broadcasts each saved pose on the
 * leader only, and each TransitionBotModelLoader with a matching id moves its placeholder. Saving
 * from the context menu empties the list, then broadcasts a request whose callback each subscribed
 * loader calls with its id and pose. After that it calls the base Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.FightPrepare.Transition
{
    public class TransitionBotsPlaceholdersSettings : TransitionSettingsBase<TransitionBotsPlaceholdersSettings>
    {
        public const string EVENT_APPLY_SETTINGS = "TransitionBotsPlaceholdersSettings.ApplySettings";
        public const string EVENT_SAVE_SETTINGS = "TransitionBotsPlaceholdersSettings.SaveSettings";

        [Serializable]
        private sealed class SettingsItem
        {
            public string Id;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
        }

        [HideInInspector]
        [SerializeField]
        private List<SettingsItem> _settingItems;

        public override void Apply(bool isLeader)
        {
            // Non-leader models return early, so the poses are broadcast only for the leader.
            if (!isLeader)
            {
                return;
            }
            foreach (var item in _settingItems)
            {
                CommandsStreams.Main.OnNext(TransitionBotsPlaceholdersSettings.EVENT_APPLY_SETTINGS,
                    item.Id, item.LocalPosition, item.LocalRotation);
            }
        }

        protected override void OnSave(TransitionBotsPlaceholdersSettings settingsHolder)
        {
            // The holder receives this list object itself.
            settingsHolder._settingItems = _settingItems;
        }

        [ContextMenu("SavePlaceholderPositions")]
        private void SavePlaceholderPositions()
        {
            if (_settingItems == null)
            {
                _settingItems = new List<SettingsItem>();
            }
            else
            {
                // Emptying the list first keeps a repeated save from adding duplicate entries.
                _settingItems.Clear();
            }
            CommandsStreams.Main.OnNext(EVENT_SAVE_SETTINGS, new Action<string, Vector3, Quaternion>(OnSaveSettingsCallback));

            Save();
        }

        private void OnSaveSettingsCallback(string id, Vector3 localPosition, Quaternion localRotation)
        {
            _settingItems.Add(new SettingsItem
            {
                Id = id,
                LocalPosition = localPosition,
                LocalRotation = localRotation
            });
        }
    }
}
