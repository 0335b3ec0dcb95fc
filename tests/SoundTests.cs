/*
 * Drives the UniSound SoundSystem directly on a fresh engine. It covers background music fades and
 * crossfades, channel allocation for each play type, stopping, mute and volume rules, and
 * SoundBank's clip cache limit. Fresh restarts the engine on new data and returns the initialized
 * system. Source finds a channel's AudioSource by its child name, which is the channel number
 * followed by _[Channel]. Time passes only through frames, so fades and delays are checked at
 * fixed amounts of game time.
 */
using System.IO;
using UniSound;
using UnityEngine;
using Xunit;

public class SoundTests
{
    static SoundSystem Fresh(string assets = null)
    {
        Engine.Quit();
        Engine.Setup(assets ?? GameRun.Assets, GameRun.NewDataDir());
        return SoundSystem.Instance.Initialize();
    }

    static AudioSource Source(int channel)
    {
        return SoundSystem.Instance.transform.Find(channel + "_[Channel]").GetComponent<AudioSource>();
    }

    [Fact]
    public void BackgroundMusicFadesInLoopsAndCrossFades()
    {
        var ss = Fresh();
        int id = ss.PlayBGMusic("BGM_Setting");
        // After 0.35 s the fade-in is partway, with volume between 0.4 and 0.7. By 2.85 s it is
        // looping at exactly 1.
        GameRun.Frames(0.35f);
        var src = Source(id);
        Assert.True(src.isPlaying);
        Assert.InRange(src.volume, 0.4f, 0.7f);
        GameRun.Frames(2.5f);
        Assert.True(src.isPlaying && src.loop);
        Assert.Equal(1f, src.volume);
        // Asking again for the music already playing returns -1.
        Assert.Equal(-1, ss.PlayBGMusic("BGM_Setting"));

        // A different track reuses the same channel. The old clip fades down first, and 1.75 s
        // later the new clip is in place at volume 1.
        Assert.Equal(id, ss.PlayBGMusic("BGM_Game"));
        GameRun.Frames(0.25f);
        Assert.Equal("BGM_Setting", src.clip.name);
        Assert.InRange(src.volume, 0.3f, 0.7f);
        GameRun.Frames(1.5f);
        Assert.Equal("BGM_Game", src.clip.name);
        Assert.Equal(1f, src.volume);
    }

    [Fact]
    public void SoundsTakeFreeChannelsAndRefuseRepeats()
    {
        var ss = Fresh();
        // Each play type takes the next free channel, 0 to 4 in call order. Play's last three
        // arguments place the source at (1, 2, 3).
        int normal = ss.Play("click", 0, true, 1, 2, 3);
        int ambient = ss.PlayAmbient("btn");
        int ui = ss.PlayUI("btn2");
        int speech = ss.PlaySpeech("Finish");
        int fight = ss.PlayFight("click", 0.5f, 7);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { normal, ambient, ui, speech, fight });
        Engine.Frame(0.05f);
        // After one frame, the same clip on the same type is refused with -1. A different clip on
        // the UI type gets the UI channel back.
        Assert.Equal(-1, ss.Play("click"));
        Assert.Equal(-1, ss.PlayAmbient("btn"));
        Assert.Equal(-1, ss.PlayUI("btn2"));
        Assert.Equal(-1, ss.PlaySpeech("Finish"));
        Assert.Equal(ui, ss.PlayUI("click"));
        Assert.Equal(new Vector3(1, 2, 3), Source(normal).transform.position);
        ss.ResetChannelPos(normal, new Vector3(4, 5, 6));
        Assert.Equal(new Vector3(4, 5, 6), Source(normal).transform.position);

        // The fight sound, given 0.5 and tag 7, stays silent at first and is counted under its tag
        // while it waits. It plays after 0.5 s, and once it has finished the tag count is 0.
        Assert.False(Source(fight).isPlaying);
        Assert.Equal(1u, ss.GetTaggedChannelCount(7));
        GameRun.Frames(0.5f);
        Assert.True(Source(fight).isPlaying);
        GameRun.Frames(0.5f);
        Assert.True(ss.IsSoundFinished(fight));
        Assert.False(ss.IsSoundFinished(ambient));
        Assert.Equal(0u, ss.GetTaggedChannelCount(7));

        // Twenty-five more fight sounds fill the pool. The next one is refused, and the system
        // then holds 21 channel children.
        for (int i = 0; i < 25; i++) ss.PlayFight("click");
        Assert.Equal(-1, ss.PlayFight("click"));
        Assert.Equal(21, ss.transform.childCount);
    }

    [Fact]
    public void ANameWithoutAClipFreesItsChannelAfterItsWaitLoadTime()
    {
        var ss = Fresh();
        // A name with no clip keeps its channel busy for between 0.3 and 0.6 s before the channel
        // is freed.
        int id = ss.Play("no_such_sound");
        GameRun.Frames(0.3f);
        Assert.False(ss.IsSoundFinished(id));
        GameRun.Frames(0.3f);
        Assert.True(ss.IsSoundFinished(id));
    }

    [Fact]
    public void StoppingEndsChannelsByIdTypeOrAll()
    {
        var ss = Fresh();
        int bgm = ss.PlayBGMusic("BGM_Game");
        int amb = ss.PlayAmbient("btn");
        int amb2 = ss.PlayAmbient("click");
        GameRun.Frames(0.2f);
        // IsSoundFinished turns true as soon as a stop call returns, without a frame. StopChannel
        // ends one channel, Stop ends a whole play type, and StopAll ends the rest.
        ss.StopChannel(amb);
        Assert.True(ss.IsSoundFinished(amb));
        Assert.False(Source(amb).isPlaying);
        ss.Stop(ChannelPlayType.BGMusic);
        Assert.True(ss.IsSoundFinished(bgm));
        Assert.False(ss.IsSoundFinished(amb2));
        ss.StopAll();
        Assert.True(ss.IsSoundFinished(amb2));
    }

    [Fact]
    public void MutesAndVolumesApplyToWhatPlays()
    {
        var ss = Fresh();
        // Mute and the volumes are static, so the finally block puts them back and they don't
        // carry into other tests.
        try
        {
            int bgm = ss.PlayBGMusic("BGM_Game");
            int amb = ss.PlayAmbient("btn");
            GameRun.Frames(1);
            // otherMusicVolume reaches the playing source at once, while bgMusicVolume takes one
            // frame. The master scale multiplies both, giving 0.3 * 0.5 = 0.15 and 0.5 * 0.5 =
            // 0.25.
            SoundSystem.otherMusicVolume = 0.3f;
            Assert.Equal(0.3f, Source(amb).volume, 3);
            SoundSystem.bgMusicVolume = 0.5f;
            Engine.Frame(0.05f);
            Assert.Equal(0.5f, Source(bgm).volume, 3);
            SoundSystem.masterVolumeScale = 0.5f;
            Engine.Frame(0.05f);
            Assert.Equal(0.15f, Source(amb).volume, 3);
            Assert.Equal(0.25f, Source(bgm).volume, 3);

            // Muting a category finishes its playing sounds at once and refuses new plays in it.
            // The other category is left alone.
            SoundSystem.isMuteOtherMusic = true;
            Assert.True(ss.IsSoundFinished(amb));
            Assert.False(ss.IsSoundFinished(bgm));
            Assert.Equal(-1, ss.PlayUI("click"));
            SoundSystem.isMuteOtherMusic = false;
            SoundSystem.isMuteBGMusic = true;
            Assert.True(ss.IsSoundFinished(bgm));
            Assert.Equal(-1, ss.PlayBGMusic("BGM_Setting"));
            Assert.NotEqual(-1, ss.PlayUI("click"));

            // Mute takes the enabled state: Mute(false) sets isMuted and silences everything, and
            // Mute(true) lets sounds play again.
            ss.Mute(false);
            Assert.True(ss.isMuted);
            Assert.True(ss.IsSoundFinished(amb) && ss.IsSoundFinished(bgm));
            Assert.Equal(-1, ss.Play("btn2"));
            ss.Mute(true);
            Assert.NotEqual(-1, ss.Play("btn2"));
        }
        finally
        {
            ss.Mute(true);
            SoundSystem.bgMusicVolume = SoundSystem.otherMusicVolume = SoundSystem.masterVolumeScale = 1;
        }
    }

    /// <summary>
    /// Writes a silent PCM WAV, 8000 Hz, 8-bit and mono, of the given length. The RIFF size is 36
    /// plus the sample bytes, so 0.1 s gives 800 samples and a size of 836.
    /// </summary>
    static void Wav(string path, float seconds)
    {
        int n = (int)(seconds * 8000);
        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(n); w.Write(new byte[n]);
        }
    }

    [Fact]
    public void PastTwentyClipsTheOldestReleasedUnreferencedOneIsUnloaded()
    {
        string assets = GameRun.NewDataDir();
        Directory.CreateDirectory(Path.Combine(assets, "Resources/Sound"));
        for (int i = 0; i < 22; i++) Wav(Path.Combine(assets, "Resources/Sound/s" + i + ".wav"), 0.1f);
        var ss = Fresh(assets);

        // s0 is prepared as immortal, s1 and s2 become referenced by playing, and s3 onward are
        // only prepared.
        ss.PrepareSound("s0", true);
        ss.PlayAmbient("s1");
        ss.Play("s2");
        GameRun.Frames(0.5f);
        for (int i = 3; i < 22; i++) ss.PrepareSound("s" + i);
        int loaded = SoundBank.GetCachedClipNum(false);
        // Passing true counts one clip more than passing false. The test's last line shows that
        // this extra clip is the immortal s0.
        Assert.Equal(loaded + 1, SoundBank.GetCachedClipNum(true));

        // One unload drops exactly one clip, s3, the oldest released clip with no reference. s0,
        // s1 and s2 stay loaded.
        SoundBank.CheckAndUnloadBufferClip();
        Assert.Equal(loaded - 1, SoundBank.GetCachedClipNum(false));
        Assert.False(SoundBank.GetSoundBuffer("s3", false).isLoadedRight);
        Assert.True(SoundBank.GetSoundBuffer("s0", false).isLoadedRight);
        Assert.True(SoundBank.GetSoundBuffer("s1", false).isLoadedRight);
        Assert.True(SoundBank.GetSoundBuffer("s2", false).isLoadedRight);

        ss.SetSoundImmortal("s0", false);
        Assert.Equal(SoundBank.GetCachedClipNum(true), SoundBank.GetCachedClipNum(false));
    }
}
