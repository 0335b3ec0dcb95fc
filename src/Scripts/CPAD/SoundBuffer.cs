/*
 * Wraps one AudioClip loaded from Resources at "Sound/" plus soundName, with a reference count and
 * a last-release time that SoundBank uses to choose what to unload. Load runs synchronously and
 * does nothing when a clip is already present. UnloadClip frees the clip and clears
 * _isLoadedRight, so the buffer can be loaded again.
 */
using UnityEngine;




namespace UniSound

{
    internal class SoundBuffer

    {

      
        /// <summary>
        /// SoundBank never chooses immortal buffers for eviction.
        /// </summary>
        public bool immortal;

        float _lastDecRefTime;

        bool _isLoadedRight;



        /// <summary>
        /// Stored only; Load does not consult it.
        /// </summary>
        public SoundSourceType sourceType; 

        


        public SoundBuffer(string soundName, SoundSourceType sourceType)

        {

            this.soundName=soundName;

            this.sourceType=sourceType;

        }

        /// <summary>
        /// 音频剪辑, 音效AudioSource的.clip 引用该字段.
        /// </summary>
        private AudioClip _clip;


        public string soundName
        {
            get;
            internal set;
        }

        public AudioClip clip
        {
            get{
                return _clip;
            }
        }

        private uint _refCount;

        public uint refCount
        {
            get{
                return _refCount;
            }
        }

        public bool isLoaded
        {
            get{
                return _clip!=null;
            }
        }

        public bool isLoadedRight
        {
            get{
                return _isLoadedRight;
            }
        }

        public float lastDecRefTime
        {
            get{
                return _lastDecRefTime;
            }
        }

        public void AddRef()

        {

            _refCount++;

        }



        public void DecRef()

        {

            // The time is stamped even when the count is already 0, and the unsigned count never
            // drops below 0.
            _lastDecRefTime=Time.time;

            if(_refCount>0)

            _refCount--;

        }



        public void UnloadClip()

        {

            if(_isLoadedRight && _clip!=null)

            {

                Resources.UnloadAsset(_clip);

                _clip=null;

            }

            _isLoadedRight=false;

        }


        bool isLoading=false;
        public void Load()

        {
            if(isLoading)
            {
                return;
            }

            if(_clip!=null)
            {
                return;
            }

            isLoading=true;

            // The as-cast yields null when the asset is missing or is not an AudioClip, which
            // leaves _isLoadedRight false.
            _clip=Resources.Load("Sound/"+soundName) as AudioClip;          

            _isLoadedRight=_clip!=null;

            isLoading=false;

        }

    }

}
