/*
 * Sound source formats; MP3 is the only member declared.
 */
namespace UniSound
{
    public enum SoundSourceType
    {
        MP3,
    }
}
