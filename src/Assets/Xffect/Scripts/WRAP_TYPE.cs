/*
 * Ways a curve treats times past its length: none, loop, ping-pong.
 */
namespace Xft
{
    public enum WRAP_TYPE
    {
        NONE,
        LOOP,
        PINGPONG,
    }
}
