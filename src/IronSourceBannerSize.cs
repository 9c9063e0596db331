/// <summary>
/// Numbers start at 1, so a default of 0 matches no size, and using TABLET_BANNER gives a compiler
/// warning.
/// </summary>
public enum IronSourceBannerSize
{
    BANNER = 1, //320x50
    LARGE_BANNER = 2, //320x90
    RECTANGLE_BANNER = 3, //300x250
    [System.ObsoleteAttribute("This is no longer in use. Use IronSource.updateBanner() instead", false)]
    TABLET_BANNER = 4, //728x90
    SMART_BANNER = 5 //For static this is still from 1-5
};
