/*
 * Drives one AudioSource through a per-frame state machine: it optionally waits, fades out the
 * current clip, waits for the next SoundBuffer to load, then fades in or starts it at full volume,
 * and frees itself when playback ends. SoundSystem queues a sound with SetWaitPlayData, calls
 * Update every frame, and uses Stop, DirtyVolume and SetPosition to react to user actions. Two
 * SoundBuffer slots are reference-counted: the pending buffer gets AddRef when queued, and its
 * reference moves to the current slot in PlayWaitBuffer. Every path that drops a buffer calls
 * DecRef. The target volume is read from SoundSystem's static mute, volume and master-scale
 * settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UniSound
{
    /// <summary>
    /// States run Wait, FadeOut, WaitLoad, FadeIn, Playing, Free, and a stage is skipped when there
    /// is no delay, no fade time or nothing audible to fade.
    /// </summary>
    internal class SoundChannel
    {
        private int _id;  // 与SoundChannel的序号相同
        public ChannelPlayType playingType; // 正在播放或准备播放的声音的类型
        private AudioSource audioSource;
        private SoundBuffer currPlayBuffer; // 当前播放的缓存数据
        private SoundBuffer waitPlayBuffer; // 要播放的缓存数据
        private SoundChannelState _state;  // 播放状态
        private bool is3D; // 是否是3D音效
        /// <summary>
        /// Volume moves by deltaTime/fadeTime each frame, so a full 0-to-1 ramp takes fadeTime
        /// seconds; zero selects the no-fade paths.
        /// </summary>
        private float fadeTime = 1; // 渐变时间(渐进和渐出采用同一时间)
        private float waitTime; // 等待时间
        private float waitLoadTime; // 等待加载资源时间
        private Vector3 pos; // 3D位置
        private bool loop; // 是否循环播放
        private int _tag;      // 音乐标签ID,用于播放管理器,供前端程序使用。目前仅在播放F类型音乐时有效
        private Transform transAudioSource;

        public SoundChannel(int _id, AudioSource audioSource)
        {
            this._id = _id;
            // Starting at 0 makes the first fade-in ramp up from silence.
            audioSource.volume = 0.0f;
            this.audioSource = audioSource;
            transAudioSource = audioSource.transform;
        }

        public int id
        {
            get { return _id; }
        }

        public int tag
        {
            get { return _tag; }
        }

        public bool isPlaying
        {
            get { return _state != SoundChannelState.Free; }
        }

        public string currPlaySoundName
        {
            get
            {
                // The pending buffer is checked first, so SoundSystem's duplicate checks also see
                // a sound that is queued but not yet audible.
                if (waitPlayBuffer != null)
                {
                    return waitPlayBuffer.soundName;
                }
                if (currPlayBuffer != null)
                {
                    return currPlayBuffer.soundName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Example: BGMusic with bgMusicVolume 0.8 and masterVolumeScale 0.5 gives 0.4; a muted
        /// category gives 0 whatever its volume.
        /// </summary>
        private float targetVolume
        {
            get
            {
                float volume = 0;
                if (playingType == ChannelPlayType.BGMusic)
                {
                    volume = SoundSystem.isMuteBGMusic ? 0 : SoundSystem.bgMusicVolume;
                }
                else
                {
                    volume = SoundSystem.isMuteOtherMusic ? 0 : SoundSystem.otherMusicVolume;
                }

                return volume * SoundSystem.masterVolumeScale;
            }
        }

        public void SetWaitPlayData(SoundBuffer waitPlayBuffer, bool is3D, float fadeTime, float waitTime,
            float waitLoadTime, Vector3 pos, bool loop, int tag)
        {
            // Releases the previously queued buffer before taking a reference on the new one; the
            // buffer that is currently playing is released later by the fade-out or by
            // PlayWaitBuffer.
            if (this.waitPlayBuffer != null)
            {
                this.waitPlayBuffer.DecRef();
            }
            waitPlayBuffer.AddRef();
            this.waitPlayBuffer = waitPlayBuffer;
            this.is3D = is3D;
            this.fadeTime = fadeTime;
            this.waitTime = waitTime;
            this.waitLoadTime = waitLoadTime;
            this.pos = pos;
            this.loop = loop;
            this._tag = tag;
            // A delay goes to Wait first; with no delay, a fade time means the current clip fades
            // out before the new one starts; with neither, the channel goes straight to loading.
            if (waitTime > 0)
            {
                _state = SoundChannelState.Wait;
            }
            else
            {
                if (fadeTime > 0)
                {
                    _state = SoundChannelState.FadeOut;
                }
                else
                {
                    _state = SoundChannelState.WaitLoad;
                }
            }
        }

        public void Update(float deltaTime)
        {
            switch (_state)
            {
                case SoundChannelState.Wait:
                    DoWait(deltaTime);
                    break;
                case SoundChannelState.FadeOut:
                    DoFadeOut(deltaTime);
                    break;
                case SoundChannelState.WaitLoad:
                    DoWaitLoad(deltaTime);
                    break;
                case SoundChannelState.FadeIn:
                    DoFadeIn(deltaTime);
                    break;
                case SoundChannelState.Playing:
                    DoPlaying(deltaTime);
                    break;
            }
        }

        private void DoWait(float deltaTime)
        {
            // Example: a waitTime of 0.25 with 0.1 s frames drops to 0.15, then 0.05, then -0.05,
            // so the channel leaves Wait on the third frame.
            waitTime -= deltaTime;
            if (waitTime < 0)
            {
                if (fadeTime > 0)
                {
                    _state = SoundChannelState.FadeOut;
                }
                else
                {
                    _state = SoundChannelState.WaitLoad;
                }
            }
        }

        private void DoFadeOut(float deltaTime)
        {
            // Nothing is audible to fade, so the channel skips directly to loading the next
            // buffer.
            if (!audioSource.isPlaying)
            {
                _state = SoundChannelState.WaitLoad;
                return;
            }
            // Example: fadeTime 0.5 with deltaTime 0.1 lowers volume by 0.2 per frame, taking it
            // from 1 to 0 in about five frames.
            float volume = audioSource.volume - deltaTime/fadeTime;
            if (volume < 0)
            {
                volume = 0;
            }
            audioSource.volume = volume;
            // The clamp guarantees an exact zero, and only then is the old clip stopped and its
            // buffer released.
            if (volume == 0)
            {
                _state = SoundChannelState.WaitLoad;
                EndCurrPlay();
            }
        }

        private void DoWaitLoad(float deltaTime)
        {
            // With nothing queued there is nothing to start, so the channel frees itself.
            if (waitPlayBuffer == null)
            {
                Stop();
                return;
            }
            // The load timeout counts down only while the buffer is unloaded. When it runs out,
            // the sound is dropped and the channel is freed rather than starting late.
            if (!waitPlayBuffer.isLoaded)
            {
                waitLoadTime -= deltaTime;
                if (waitLoadTime <= 0)
                {
                    Stop();
                }
            }
            else
            {
                // With a fade, volume rises from its current level, which is 0 after a fade-out or
                // on a new channel. Without a fade, volume is set to the target at once.
                if (fadeTime > 0)
                {
                    _state = SoundChannelState.FadeIn;
                }
                else
                {
                    _state = SoundChannelState.Playing;
                    audioSource.volume = targetVolume;
                }
                PlayWaitBuffer();
            }
        }

        private void DoFadeIn(float deltaTime)
        {
            float volume = targetVolume;
            // Volume only rises here; if the target is below the current volume, the clamp sets it
            // to the target on the first frame. The target is read again every frame, so settings
            // changed during the fade are followed.
            float newVolume = audioSource.volume + deltaTime/fadeTime;
            if (newVolume > volume)
            {
                newVolume = volume;
            }
            audioSource.volume = newVolume;
            if (newVolume == volume)
            {
                _state = SoundChannelState.Playing;
            }
        }

        private void DoPlaying(float deltaTime)
        {
            // A non-looping clip that has ended, or a source stopped some other way, frees the
            // channel.
            if (!audioSource.isPlaying)
            {
                Stop();
            }
        }

        private void EndCurrPlay()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            // Clearing the clip stops the AudioSource from referring to the buffer's clip before
            // the buffer reference is released.
            audioSource.clip = null;
            if (currPlayBuffer != null)
            {
                currPlayBuffer.DecRef();
                currPlayBuffer = null;
            }
        }

        private void PlayWaitBuffer()
        {
            // Releases whatever was still current, such as a speech clip replaced without a
            // fade-out. The pending reference is then moved over without another AddRef.
            if (currPlayBuffer != null)
            {
                currPlayBuffer.DecRef();
            }
            currPlayBuffer = waitPlayBuffer;
            waitPlayBuffer = null;
            audioSource.clip = currPlayBuffer.clip;
            audioSource.loop = loop;
            transAudioSource.position = pos;
            // 3D sounds attenuate between 10 and 20 units under the linear rolloff that
            // SoundSystem.CreateAudioSource sets; 2D sounds use 3000 for both bounds.
            audioSource.minDistance = is3D ? 10 : 3000;
            audioSource.maxDistance = is3D ? 20 : 3000;
            audioSource.Play();
        }

        public void Stop()
        {
            // Free is set first so isPlaying reports false at once; both the current and the
            // pending references are then released.
            _state = SoundChannelState.Free;
            EndCurrPlay();
            if (waitPlayBuffer != null)
            {
                waitPlayBuffer.DecRef();
            }
            waitPlayBuffer = null;
        }

        //音频发生改变
        public void DirtyVolume()
        {
            // Background music that is in Playing goes back to FadeIn, so it ramps to the new
            // target; other types have their volume set to the target immediately.
            if (playingType == ChannelPlayType.BGMusic)
            {
                if (_state == SoundChannelState.Playing)
                {
                    _state = SoundChannelState.FadeIn;
                }
            }
            else
            {
                audioSource.volume = targetVolume;
            }
        }

        public void SetPosition(Vector3 pos)
        {
            this.pos = pos;
            // In other states only the stored value changes, and PlayWaitBuffer applies it when
            // the clip starts.
            if (_state == SoundChannelState.Playing || _state == SoundChannelState.FadeIn)
            {
                transAudioSource.position = pos;
            }
        }
    }
}
