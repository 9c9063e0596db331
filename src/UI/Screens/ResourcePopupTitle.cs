
/*
 * Resource popup titles, numbered 0 to 3 with None as the default.
 */
namespace UI.Screens
{
    public enum ResourcePopupTitle
    {
        None,
        Stash,
        FailedTerror,
        HelicopterCapacityExceeded
    }
}
