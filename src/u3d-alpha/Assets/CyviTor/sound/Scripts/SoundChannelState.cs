namespace UniSound
{
    /// <summary>
    /// Free is 0, so a new channel starts out Free.
    /// </summary>
    public enum SoundChannelState
    {
        Free,     // 空闲
        Wait,     // 等待播放
        FadeOut,  // 渐出当前声音
        WaitLoad, // 等待加载
        FadeIn,   // 渐入
        Playing,  // 播放中
    }
}
