/*
 * Declares the Xft enum EMITTYPE, which has no named members.
 */
namespace Xft
{
    public enum EMITTYPE
    {
    }
}
