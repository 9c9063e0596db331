/// <summary>
/// Determines zoom type, the scroll wheel will change zooming to this type
/// </summary>
public enum ZoomMode
{
    /// <summary>
    /// ThirdPerson is 0, so an unset field starts in third person.
    /// </summary>
    ThirdPerson,
    FirstPerson,
}
