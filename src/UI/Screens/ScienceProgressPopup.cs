/*
 * Popup showing science progress after a fight, built from a context holding the bonus skills and
 * a callback. With a SCIENCE skill present, the bar starts from the user's science level at fight
 * start and its completion runs OnDone.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay.Audio;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens
{
  [UiScreen(Type = ScreenType.ScienceProgressPopup)]
  public class ScienceProgressPopup : MonoBehaviour, IInitWithContext
  {
    [SerializeField]
    ScienceProgressBar _scienceProgressBar;

    Action _callback;

    public void InitWithContext(object context)
    {
      var userInfo = UserInfo.GetUserInfo();
      var scienceLevel = userInfo.StartFightScienceLevel;

      var skills = context.GetFromContext<List<BonusSkillInfo>>();
      _callback = context.GetFromContext<Action>();

      // Without a SCIENCE skill the popup closes itself and invokes the callback.
      var scienceSkill = skills.Find(skill => skill.Skill.Code == "SCIENCE");

      if (scienceSkill == null)
      {
        UIManager.CloseScreen(ScreenType.ScienceProgressPopup);
        _callback.SafeInvoke();
        return;
      }

      _scienceProgressBar.Initialize(scienceSkill, scienceLevel, OnDone);
    }

    void OnDone()
    {
      // The sound stop happens only if this GameObject has the component; the callback runs either
      // way.
      var soundingProccess = GetComponent<SoundingProcessControl>();
      if (soundingProccess != null)
      {
        soundingProccess.StopSoundingProcess();
      }

      _callback.SafeInvoke();
    }
  }
}
