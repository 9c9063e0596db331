/*
 * Achievement operations for Google Games: each method forwards its arguments unchanged to the
 * wrapped MCSGoogleGamesAchievementsImpl. Most operations come in pairs, one taking an
 * MCSAchievement and one taking its id string, and both reach matching overloads of the impl.
 * Per-achievement calls report through AchievementCallback and AchievementErrorCallback, which
 * carry a string, while GetList and ShowAll use the exception-only ErrorCallback.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class MCSGoogleGamesAchievements
  {
    /// <summary>
    /// Success callback for Increment, Reveal, SetSteps and Unlock; it receives a string.
    /// </summary>
    public delegate void AchievementCallback(String achievement);

    /// <summary>
    /// Error callback for the per-achievement calls; it pairs the achievement string with the
    /// SolteLorException.
    /// </summary>
    public delegate void AchievementErrorCallback(String achievement, 
                                                  SolteLorException exception);

    /// <summary>
    /// Success callback for GetList.
    /// </summary>
    public delegate void AchievementListCallback(List<MCSAchievement> achievements);

    /// <summary>
    /// Takes only the exception, unlike SolteLor.ErrorCallback, which also receives the SolteLor.
    /// The two are not interchangeable.
    /// </summary>
    public delegate void ErrorCallback(SolteLorException exception);

    private MCSGoogleGamesAchievementsImpl _impl;

    public MCSGoogleGamesAchievements(MCSGoogleGamesAchievementsImpl impl)
    {
      _impl = impl;
    }

    /// <summary>
    /// forceLoad is passed on as given; this wrapper does no caching of its own.
    /// </summary>
    public void GetList(Boolean forceLoad,
                        AchievementListCallback onSuccess, 
                        ErrorCallback onError)
    {
      _impl.GetList(forceLoad, onSuccess, onError);
    }

    /// <summary>
    /// steps goes through unchecked, so zero or negative counts reach the impl as they are.
    /// </summary>
    public void Increment(MCSAchievement achievement,
                          Int32 steps,
                          AchievementCallback onSuccess,
                          AchievementErrorCallback onError)
    {
      _impl.Increment(achievement, steps, onSuccess, onError);
    }

    public void Increment(String achievementId,
                          Int32 steps,
                          AchievementCallback onSuccess,
                          AchievementErrorCallback onError)
    {
      _impl.Increment(achievementId, steps, onSuccess, onError);
    }

    public void Reveal(MCSAchievement achievement,
                       AchievementCallback onSuccess,
                       AchievementErrorCallback onError)
    {
      _impl.Reveal(achievement, onSuccess, onError);
    }

    public void Reveal(String achievementId,
                       AchievementCallback onSuccess,
                       AchievementErrorCallback onError)
    {
      _impl.Reveal(achievementId, onSuccess, onError);
    }

    /// <summary>
    /// SetSteps and Increment share one signature, so swapping the two names still compiles; only
    /// the impl decides what each does with steps.
    /// </summary>
    public void SetSteps(MCSAchievement achievement, 
                         Int32 steps, 
                         AchievementCallback onSuccess,
                         AchievementErrorCallback onError)
    {
      _impl.SetSteps(achievement, steps, onSuccess, onError);
    }

    public void SetSteps(String achievementId,
                         Int32 steps,
                         AchievementCallback onSuccess,
                         AchievementErrorCallback onError)
    {
      _impl.SetSteps(achievementId, steps, onSuccess, onError);
    }

    /// <summary>
    /// Takes only an error callback; nothing here reports success.
    /// </summary>
    public void ShowAll(ErrorCallback onError)
    {
      _impl.ShowAll(onError);
    }

    public void Unlock(MCSAchievement achievement,
                       AchievementCallback onSuccess,
                       AchievementErrorCallback onError)
    {
      _impl.Unlock(achievement, onSuccess, onError);
    }

    public void Unlock(String achievementId, 
                       AchievementCallback onSuccess,
                       AchievementErrorCallback onError)
    {
      _impl.Unlock(achievementId, onSuccess, onError);
    }
  }
}
