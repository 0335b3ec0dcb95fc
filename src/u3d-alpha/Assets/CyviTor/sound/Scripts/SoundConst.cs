/*
 * Limits and defaults shared by the sound module: MAX_CHANNEL_NUM sets the pool thresholds in
 * GetFreeChannel, and INVALID_SNDINST_ID is what the Play methods return on failure.
 */
namespace UniSound
{
    public class SoundConst
    {
        public const int MAX_CHANNEL_NUM = 10;
        public const int INVALID_SNDINST_ID = -1;
        public const float VOLUME_MIN = 0.0f;    //最小音量
        public const float VOLUME_DEFAULT = 0.5f;    //默认音量
        public const float VOLUME_MAX = 1.0f;            //最大音量
        //缓存Clip数量上限
        public const int MAX_CACHE_CLIP_NUM = 20;
    }
}
