/*
 * Screen resolution categories that ResolutionHelper.CurrentResolution chooses between by scale
 * factor.
 */
namespace Ixmezo.LockScreenAgent
{
    public enum Resolutions 
    {
        WVGA,
        WXGA,
        HD720p
    }
}
