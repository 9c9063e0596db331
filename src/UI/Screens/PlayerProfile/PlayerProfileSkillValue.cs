/*
 * Profile value row for one skill. Init sets the title phrase and icon from the skill definition
 * in storage. It subscribes to the user's value for that skill and returns the subscription for
 * the caller to dispose. Each change hides the row when the value is zero or less. Otherwise it
 * passes the current value and the recommended value for the user's current level to the base
 * Init.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    public class PlayerProfileSkillValue : PlayerProfileValue
    {
        [SerializeField]
        private SetPhrase _skillTitle;
        [SerializeField]
        private Image _skillIcon;

        private UserInfo _userInfo;
        private Storage _storage;
        private string _skillType;

        public IDisposable Init(UserInfo userInfo, Storage storage, string skillType)
        {
            _userInfo = userInfo;
            _storage = storage;
            _skillType = skillType;
            var skill = _storage.GetSkill(skillType);
            _skillTitle.Phrase = skill.TitlePhraseId.Code;
            _skillIcon.sprite = skill.LoadIconSprite();

            return _userInfo.GetSkill(skillType).Subscribe(OnSkillChanged);
        }

        private void OnSkillChanged(int currentSkillValue)
        {
            // A skill value of 0 or below hides the row.
            if (currentSkillValue <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            
            var levelInfo = GetCurrentLevelInfo();
            // With no entry for the current level, the row stays visible but its values are not
            // updated.
            if (levelInfo != null)
            {
                var recommendedSkillValue = levelInfo.RecommendedSkills.Get(_skillType);
                Init(currentSkillValue, recommendedSkillValue);
            }
        }

        private ServerData.Levels GetCurrentLevelInfo()
        {
            // Returns the level entry matching the user's current level, or null.
            return _storage.Levels.FindValue(levels => levels.Level == _userInfo.Level.CurrentValue);
        }
    }
}
