/*
 * Names six kinds of channel play, from Normal to Fight.
 */
namespace UniSound
{
    public enum ChannelPlayType
    {
        Normal,
        BGMusic,
        Speech,
        Ambient,
        UI,
        Fight,
    }
}
