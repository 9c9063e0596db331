namespace UI
{
  /// <summary>
  /// Screen model controller that takes its settings from the weapon model it shows.
  /// </summary>
  public class BaseWeaponModelController : ScreenModelController
  {
    /// <summary>
    /// A weapon without settings leaves the current ones.
    /// </summary>
    public virtual void ForceApplySettings(WeaponScreenModelViewSettings settings)
    {
      if (settings != null)
      {
        settings.ApplyTo(this);
      }
    }

    public void ForceApplySettings(ScreenModelViewSettings settings)
    {
      if (settings != null)
      {
        ApplySettings(settings);
      }
    }
  }
}
