/*
 * Banner ad placements; BOTTOM is the only one declared.
 */
namespace CPAD
{
    public enum ADBannerType
    {
        BOTTOM,
    }
}
