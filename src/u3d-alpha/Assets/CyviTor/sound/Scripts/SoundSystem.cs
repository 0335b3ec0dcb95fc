/*
 * Owns a pool of SoundChannels, each on its own child AudioSource, and offers play, stop and
 * settings calls for background music, speech, ambient, UI, fight and general sounds. Each Play
 * method gets a SoundBuffer through SoundBank and starts loading it. It then picks a channel: the
 * playing one of its category for music, speech and UI, otherwise a free or new one. It queues the
 * buffer with per-category fade, delay, loop and load-timeout values, and returns the channel's
 * list index or -1. LateUpdate steps every channel. Static mute and volume setters stop or
 * re-volume the channels of the matching category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniSound;

// 声音管理模块
[ExecuteInEditMode]
public class SoundSystem : MonoBehaviour
{
    /// <summary>
    /// Set by Instance or Initialize; the static setters below dereference it, so one of those must
    /// run before any mute or volume property is changed.
    /// </summary>
    private static SoundSystem _inst = null;

    public const string SoundListFileName = "FileRoot/Sound.bt";

    private static bool _isMuteBGMusic;
    private static bool _isMuteOtherMusic;
    /// <summary>
    /// These start at full volume; SoundChannel.targetVolume multiplies the category volume by
    /// _masterVolumeScale.
    /// </summary>
    private static float _bgMusicVolume = 1;
    private static float _otherMusicVolume = 1;
    private static float _masterVolumeScale = 1;

    private AudioClip _emptyClip;
    /// <summary>
    /// A channel's position in this list is its id, which the Play methods return. The list only
    /// grows in this class, so ids stay valid.
    /// </summary>
    private List<SoundChannel> listSoundChannel = new List<SoundChannel>();

    public bool isMuted
    {
        get { return isMuteBGMusic && isMuteOtherMusic; }
    }
    /// <summary>
    /// Null until Initialize has loaded the clip.
    /// </summary>
    public static AudioClip emptyAudioClip
    {
        get
        {
            return _inst._emptyClip;
        }
    }

    public static SoundSystem Instance
    {
        get
        {
            if (_inst != null)
            {
                return _inst;
            }
            GameObject root = null;
            // Keeps the first SoundSystem found and destroys the GameObjects of any others, so
            // only one channel pool exists.
            SoundSystem[] listInst = (SoundSystem[])FindObjectsOfType(typeof(SoundSystem));
            if (listInst.Length > 0 && listInst[0] != null)
            {
                root = listInst[0].gameObject;
                for (int i = 1; i < listInst.Length; i++)
                {
                    DestroyImmediate(listInst[i].gameObject);
                }
            }
            // When no instance is in the scene, a new root object is created and kept across scene
            // loads.
            if (root == null)
            {
                root = new GameObject("[UniSoundSystem]");
                DontDestroyOnLoad(root);
            }
            _inst = root.GetComponent<SoundSystem>();
            if (_inst == null)
            {
                _inst = root.AddComponent<SoundSystem>();
            }

            // Makes sure something hears the sources: the main camera's AudioListener if it has
            // one, otherwise a new one on the root.
            AudioListener listener = null;
            if (Camera.main != null)
            {
                listener = Camera.main.GetComponent<AudioListener>();
            }
            if (listener == null)
            {
                listener = root.AddComponent<AudioListener>();
            }

            return _inst;
        }
    }

    public SoundSystem Initialize()
    {
        if (_inst == null)
        {
            // When no instance exists yet, this creates a separate object rather than the
            // persistent root that Instance builds.
            GameObject go = new GameObject(typeof(SoundSystem).Name);
            _inst = go.AddComponent<SoundSystem>();
            go.AddComponent<AudioListener>();
        }
        // This runs on every call, even when an instance already existed.
        _inst._emptyClip = Resources.Load("Default/Sound/empty_sound") as AudioClip;

        return _inst;
    }

    public int Play(string soundName, float waitTime = 0, bool is3D = false, float posX = 0, float posY = 0, float posZ = 0, float waitLoadTime = 0.5f, bool loop = false)
    {
        // IsPlaying also matches queued sounds, so the same name cannot start twice on two
        // channels.
        if (_isMuteOtherMusic || IsPlaying(soundName))
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();
        SoundChannel channel = GetFreeChannel();
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.Normal;
        // With fade time 0, a free channel goes to Wait when waitTime > 0 and straight to WaitLoad
        // otherwise; the position is replaced by zero for 2D sounds.
        channel.SetWaitPlayData(soundBuffer, is3D, 0, waitTime, waitLoadTime, is3D ? new Vector3(posX, posY, posZ) : Vector3.zero,
            loop, 0);
        return channel.id;
    }

    //播放背景音乐
    public int PlayBGMusic(string soundName)
    {
        if (_isMuteBGMusic)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();
        // A playing background channel is reused, so only one track plays at a time. Its 0.5 s
        // fade fades the old track out before the new one fades in on the same AudioSource.
        SoundChannel channel = GetPlayingChannel(ChannelPlayType.BGMusic);
        if (channel != null)
        {
            //已经在播放对应的声音
            if (channel.currPlaySoundName == soundName)
            {
                // Returns -1, not the existing channel id, when the same track is already playing
                // or queued.
                return SoundConst.INVALID_SNDINST_ID;
            }
        }

        if (channel == null)
        {
            channel = GetFreeChannel();
        }
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.BGMusic;
        // Looping, 2D, no delay, and a 1 s load timeout.
        channel.SetWaitPlayData(soundBuffer, false, 0.5f, 0.0f, 1.0f, Vector3.zero, true, 0);
        return channel.id;
    }

    // 播放对白(说话声)
    public int PlaySpeech(string soundName)
    {
        if (_isMuteOtherMusic)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();
        // The speech channel is reused with no fade, so the old line keeps playing until the new
        // buffer loads; PlayWaitBuffer then swaps the clip.
        SoundChannel channel = GetPlayingChannel(ChannelPlayType.Speech);
        if (channel != null)
        {
            //已经在播放对应的声音
            if (channel.currPlaySoundName == soundName)
            {
                return SoundConst.INVALID_SNDINST_ID;
            }
        }

        if (channel == null)
        {
            channel = GetFreeChannel();
        }
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.Speech;
        channel.SetWaitPlayData(soundBuffer, false, 0.0f, 0.0f, 0.5f, Vector3.zero, false, 0);
        return channel.id;
    }

    // 播放环境音
    public int PlayAmbient(string soundName)
    {
        // As in Play, each ambient sound takes its own free channel and loops, and a name that is
        // already playing is rejected.
        if (_isMuteOtherMusic || IsPlaying(soundName))
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();
        SoundChannel channel = GetFreeChannel();
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.Ambient;
        channel.SetWaitPlayData(soundBuffer, false, 0.0f, 0.0f, 0.3f, Vector3.zero, true, 0);
        return channel.id;
    }

    public int PlayUI(string soundName)
    {
        if (_isMuteOtherMusic)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();
        // A playing UI channel is reused, so a new UI sound replaces the current one once it has
        // loaded, with the same no-fade handover as speech.
        SoundChannel channel = GetPlayingChannel(ChannelPlayType.UI);
        if (channel != null)
        {
            //已经在播放对应的声音
            if (channel.currPlaySoundName == soundName)
            {
                return SoundConst.INVALID_SNDINST_ID;
            }
        }

        if (channel == null)
        {
            channel = GetFreeChannel();
        }
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.UI;
        channel.SetWaitPlayData(soundBuffer, false, 0.0f, 0.0f, 0.3f, Vector3.zero, false, 0);
        return channel.id;
    }
	
    public int PlayFight(string soundName, float waitTime = 0.0f, int tag = 0)
    {
        if (_isMuteOtherMusic)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        soundBuffer.Load();

        // There is no duplicate check, so the same fight sound can overlap on several channels;
        // the tag is stored for GetTaggedChannelCount.
        SoundChannel channel = GetFreeChannel();
        if (channel == null)
        {
            return SoundConst.INVALID_SNDINST_ID;
        }
        channel.playingType = ChannelPlayType.Fight;
        channel.SetWaitPlayData(soundBuffer, false, 0.0f, waitTime, 0.5f, Vector3.zero, false, tag);
        return channel.id;
    }

    private bool IsPlaying(string soundName)
    {
        // currPlaySoundName checks the queued buffer first, so a sound counts as playing from the
        // moment it is queued.
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            if (listSoundChannel[i].isPlaying && listSoundChannel[i].currPlaySoundName == soundName)
            {
                return true;
            }
        }
        return false;
    }

    public void StopChannel(int channelId)
    {
        if (channelId >= 0 && channelId < listSoundChannel.Count)
        {
            if (listSoundChannel[channelId].isPlaying)
            {
                listSoundChannel[channelId].Stop();
            }
        }
    }

    public void StopAll()
    {
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            if (listSoundChannel[i].isPlaying)
            {
                listSoundChannel[i].Stop();
            }
        }
    }

    public void Stop(ChannelPlayType type)
    {
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            // playingType is kept after Stop, so isPlaying must also be checked to skip free
            // channels.
            if (listSoundChannel[i].playingType == type && listSoundChannel[i].isPlaying)
            {
                listSoundChannel[i].Stop();
            }
        }
    }

    private SoundChannel GetPlayingChannel(ChannelPlayType type)
    {
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            // Returns the first match in list order.
            if (listSoundChannel[i].isPlaying && listSoundChannel[i].playingType == type)
            {
                return listSoundChannel[i];
            }
        }
        return null;
    }

    private SoundChannel GetFreeChannel()
    {
        // Free channels are reused before the pool grows.
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            if (!listSoundChannel[i].isPlaying)
            {
                return listSoundChannel[i];
            }
        }

        // With MAX_CHANNEL_NUM at 10, the error is logged when the pool grows from 15 to 16
        // channels. Growth stops once 21 channels exist (count > 20), so ids run from 0 to 20.
        if (listSoundChannel.Count > SoundConst.MAX_CHANNEL_NUM)
        {
            if (listSoundChannel.Count == (2 * SoundConst.MAX_CHANNEL_NUM - 5))
            {
                Debug.LogError("数量过多，可能是泄漏，请检查！");
            }
            if (listSoundChannel.Count > (2 * SoundConst.MAX_CHANNEL_NUM))
            {
                return null;
            }
        }

        // The new list index becomes both the channel id and part of the child object's name in
        // CreateAudioSource.
        int channelId = listSoundChannel.Count;

        AudioSource audioSource = CreateAudioSource(channelId);
        SoundChannel newChannel = new SoundChannel(channelId, audioSource);
        listSoundChannel.Add(newChannel);
        return newChannel;
    }

    // 新创建一个AudioSource
    private AudioSource CreateAudioSource(int sndId)
    {
        string name = sndId.ToString() + "_[Channel]";
        // Reuses an existing child with the same name, such as one already in the scene, instead
        // of adding a duplicate.
        Transform t = transform.Find(name);
        GameObject go = (t ? t.gameObject : null);
        if (go == null)
        {
            go = new GameObject(name);
        }
        go.transform.parent = transform;
        AudioSource src = go.GetComponent<AudioSource>();
        if (src == null)
        {
            src = go.AddComponent<AudioSource>();
        }
        src.playOnAwake = false;
        // Linear rolloff means the min and max distances that SoundChannel sets decide the
        // attenuation.
        src.rolloffMode = AudioRolloffMode.Linear;
        return src;
    }

    //是否静音背景音乐
    public static bool isMuteBGMusic
    {
        get { return _isMuteBGMusic; }
        set
        {
            _isMuteBGMusic = value;
            // Muting stops the background channels; unmuting does not restart anything.
            if (_isMuteBGMusic)
            {
                // 停止背景音乐
                for (int i = 0; i < _inst.listSoundChannel.Count; i++)
                {
                    if (_inst.listSoundChannel[i].playingType == ChannelPlayType.BGMusic && _inst.listSoundChannel[i].isPlaying)
                    {
                        _inst.listSoundChannel[i].Stop();
                    }
                }
            }
        }
    }

    //是否静音非背景音乐
    public static bool isMuteOtherMusic
    {
        get { return _isMuteOtherMusic; }
        set
        {
            _isMuteOtherMusic = value;
            if (_isMuteOtherMusic)
            {
                // 停止非背景音乐
                for (int i = 0; i < _inst.listSoundChannel.Count; i++)
                {
                    if (_inst.listSoundChannel[i].playingType != ChannelPlayType.BGMusic
                    && _inst.listSoundChannel[i].isPlaying)
                    {
                        _inst.listSoundChannel[i].Stop();
                    }
                }
            }
        }
    }

    //背景音乐音量
    public static float bgMusicVolume
    {
        get { return _bgMusicVolume; }
        set
        {
            // If the value is unchanged, no channel is notified.
            if (_bgMusicVolume == value)
            {
                return;
            }
            _bgMusicVolume = value;
            for (int i = 0; i < _inst.listSoundChannel.Count; i++)
            {
                if (_inst.listSoundChannel[i].playingType == ChannelPlayType.BGMusic && _inst.listSoundChannel[i].isPlaying)
                {
                    _inst.listSoundChannel[i].DirtyVolume();
                    // Only the first playing BGMusic channel is notified; PlayBGMusic reuses a
                    // playing BGMusic channel rather than opening another.
                    break;
                }
            }
        }
    }

    //非背景音乐音量
    public static float otherMusicVolume
    {
        get { return _otherMusicVolume; }
        set
        {
            if (_otherMusicVolume == value)
            {
                return;
            }
            _otherMusicVolume = value;
            for (int i = 0; i < _inst.listSoundChannel.Count; i++)
            {
                if (_inst.listSoundChannel[i].playingType != ChannelPlayType.BGMusic && _inst.listSoundChannel[i].isPlaying)
                {
                    _inst.listSoundChannel[i].DirtyVolume();
                }
            }
        }
    }

    private void LateUpdate()
    {
        // LateUpdate steps every channel once per frame; ManualUpdate is public, so callers can
        // also step channels with their own deltaTime.
        ManualUpdate(Time.deltaTime);
    }

    public void ManualUpdate(float deltaTime)
    {
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            // Channels in a muted category are not stepped. && binds tighter than ||, so each mute
            // flag is paired with its own type test.
            if (_isMuteBGMusic && listSoundChannel[i].playingType == ChannelPlayType.BGMusic
            || _isMuteOtherMusic && listSoundChannel[i].playingType != ChannelPlayType.BGMusic)
            {
                continue;
            }
            listSoundChannel[i].Update(deltaTime);
        }
    }

    void OnDestroy()
    {
    }

    public void PrepareSound(string soundName, bool immortal = false)
    {
        // Starts loading ahead of playback, so a later Play finds the buffer loaded instead of
        // waiting out its load timeout.
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, true);
        if (soundBuffer != null)
        {
            soundBuffer.Load();
            soundBuffer.immortal = immortal;
        }
    }

    public void SetSoundImmortal(string soundName, bool immortal)
    {
        // Passes false where the Play methods pass true; a null result is ignored.
        SoundBuffer soundBuffer = SoundBank.GetSoundBuffer(soundName, false);
        if (soundBuffer != null)
        {
            soundBuffer.immortal = immortal;
        }
    }

    /// <summary>
    /// enable means sound on: Mute(true) clears both mute flags, and Mute(false) sets both, which
    /// stops every playing channel.
    /// </summary>
    public void Mute(bool enable)
    {
        isMuteBGMusic = !enable;
        isMuteOtherMusic = !enable;
    }

    public bool IsSoundFinished(int channelId)
    {
        // Out-of-range ids, including -1, count as finished. Ids are reused once a channel is
        // free, so the answer reflects whatever sound that channel holds now.
        if (channelId >= 0 && channelId < listSoundChannel.Count)
        {
            return !listSoundChannel[channelId].isPlaying;
        }
        return true;
    }

    public static float masterVolumeScale
    {
        get { return _masterVolumeScale; }
        set
        {
            // There is no equality shortcut: every playing channel is notified, so BGMusic fades
            // again and other types jump to the new level.
            _masterVolumeScale = value;
            for (int i = 0; i < _inst.listSoundChannel.Count; i++)
            {
                if (_inst.listSoundChannel[i].isPlaying)
                {
                    _inst.listSoundChannel[i].DirtyVolume();
                }
            }
        }
    }

    public void ResetChannelPos(int id, Vector3 pos)
    {
        // Ids outside the pool are ignored.
        if (id >= 0 && id < listSoundChannel.Count)
        {
            listSoundChannel[id].SetPosition(pos);
        }
    }

    public uint GetTaggedChannelCount(int tag)
    {
        // Sounds started other than through PlayFight store tag 0, so a count for tag 0 includes
        // them too.
        uint count = 0;
        for (int i = 0; i < listSoundChannel.Count; i++)
        {
            if (listSoundChannel[i].isPlaying && listSoundChannel[i].tag == tag)
            {
                count++;
            }
        }
        return count;
    }
}
