/*
 * Read-only view of one achievement: every property reads straight from the wrapped
 * MCSAchievementImpl on each access, so values follow whatever that object holds and nothing is
 * cached here.
 */
namespace SolteLor
{
  public class MCSAchievement
  {
    private MCSAchievementImpl _impl;

    public MCSAchievement(MCSAchievementImpl impl)
    {
      _impl = impl;
    }

    public string AchievementId
    {
      get { return _impl.AchievementId; }
    }

    public double CompletionPercent
    {
      get { return _impl.CompletionPercent; }
    }

    public int CurrentSteps
    {
      get { return _impl.CurrentSteps; }
    }

    public string Description
    {
      get { return _impl.Description; }
    }

    public bool IsIncremental
    {
      get { return _impl.IsIncremental; }
    }

    public string Name
    {
      get { return _impl.Name; }
    }

    public AchievementState State
    {
      get { return _impl.State; }
    }

    public int TotalSteps
    {
      get { return _impl.TotalSteps; }
    }

    /// <summary>
    /// Returns the wrapped object itself, not a copy, so changes made through it show in this
    /// wrapper's properties.
    /// </summary>
    public MCSAchievementImpl GetImpl()
    {
      return _impl;
    }
  }
}
