/*
 * Animates the science experience gained in a fight on a level progress bar. Initialize stores the
 * skill bonus, starting level and completion callback; ShowExperienceCalculation hands the bar the
 * level thresholds plus start and end experience, and the bar calls OnLevelReached at each
 * threshold crossed.
 */
using System;
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace UI.Screens
{
  public class ScienceProgressBar : MonoBehaviour
  {
    [SerializeField]
    LevelExpProgressBar _progressBar;

    [SerializeField]
    Text _scienceLevel;


    int _currentLevel;
    BonusSkillInfo _scienceProgressBonus;
    bool _isInitialized;

    Action _onDone;


    public void Initialize(BonusSkillInfo scienceSkill, int level, Action onDone = null)
    {
      _scienceProgressBonus = scienceSkill;
      _currentLevel = level;

      _scienceLevel.text = _currentLevel.ToString();

      _isInitialized = true;

      _onDone = onDone;
    }

    [UsedImplicitly]
    public void ShowExperienceCalculation()
    {
      // Before Initialize nothing is shown.
      if (!_isInitialized)
      {
        return;
      }

      // Already at the cap, the bar shows its max state straight away instead of animating.
      if (IsMaxLevel(_currentLevel))
      {
        _progressBar.ShowMaxLevel(true);
        return;
      }

      var userInfo = UserInfo.GetUserInfo();
      var storage = Storage.GetStorage();
      var expLevels = storage.ScientificLevels.Select(level => level.Value.Exp).ToList();

      var startExp = userInfo.StartFightScienceExp;
      var addExp = _scienceProgressBonus.Value;
      // Example: start 120 and bonus 30 animate from 120 to 150 against each scientific level's
      // Exp.
      _progressBar.ShowProgress(expLevels, startExp, startExp + addExp, OnLevelReached, _onDone);
    }

    void OnLevelReached()
    {
      _currentLevel++;
      _scienceLevel.text = _currentLevel.ToString();
      // Reaching the cap ends the animation; otherwise the bar continues toward the target.
      if (IsMaxLevel(_currentLevel))
      {
        _progressBar.ShowMaxLevel(false);
      }
      else
      {
        _progressBar.Continue();
      }
    }

    bool IsMaxLevel(int level)
    {
      // Any level at or above the configured maximum counts as max.
      return level >= Storage.GetStorage().UserSettings.MaxScientificLevel;
    }
  }
}
