// Stand-in for the Unity engine's built-in components (UnityEngine): camera, audio, particles, renderers,
// animation, canvas. Nothing is rendered or heard; state is kept as Unity reports it.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public bool allowMSAA = true;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        /// <summary>
        /// Renders nothing in this stub, unlike Unity, where Render draws the camera's view at
        /// once.
        /// </summary>
        public void Render() { }
    }

    public sealed class AudioListener : Behaviour { }

    /// <summary>Plays its clip: isPlaying until the clip's length has passed, or until Stop when looping.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1, maxDistance = 500;
        public AudioRolloffMode rolloffMode;
        bool playing;
        float startTime;

        public bool isPlaying { get { return playing && clip != null && (loop || Time.time - startTime < clip.length); } }

        /// <summary>
        /// Unlike Unity, this stub writes a log line for each play, and Stop writes one for a clip
        /// still playing.
        /// </summary>
        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startTime = Time.time;
            Debug.Log("AudioSource play " + clip.name + (loop ? " (loop)" : string.Empty));
        }

        public void Stop()
        {
            if (isPlaying) Debug.Log("AudioSource stop " + clip.name);
            playing = false;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public float startSpeed = 5, startSize = 1, gravityModifier, startLifetime = 5, simulationSpeed = 1, yVelocity;
        public bool enableEmission = true;
        public float time;
        public int maxParticles = 1000;
        bool playing, paused;

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing && !paused; } }
        public float playbackSpeed { get { return simulationSpeed; } set { simulationSpeed = value; } }

        public void Play() { playing = true; paused = false; }
        public void Pause() { if (playing) { playing = false; paused = true; } }
        public void Stop(bool withChildren = true) { playing = paused = false; }
        public void Clear(bool withChildren = true) { time = 0; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startSpeedMultiplier { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public float startSizeMultiplier { get { return ps.startSize; } set { ps.startSize = value; } }
            public float gravityModifierMultiplier { get { return ps.gravityModifier; } set { ps.gravityModifier = value; } }
            public float startLifetimeMultiplier { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.enableEmission; } set { ps.enableEmission = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float yMultiplier { get { return ps.yVelocity; } set { ps.yVelocity = value; } }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { public float maxParticleSize = 0.5f; }
    public sealed class MeshFilter : Component { public Mesh mesh; }
    public class Collider : Component { }

    public sealed class Animation : Behaviour
    {
        /// <summary>
        /// In this stub the Animation never plays: isPlaying and Play give false and the clip count
        /// is 0, where Unity reports its real clips.
        /// </summary>
        public bool isPlaying { get { return false; } }
        public bool Play() { return false; }
        public void Stop() { }
        public int GetClipCount() { return 0; }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Fixed values in this stub: nameHash is always 0 and loop always false, unlike Unity,
        /// which reports the current state.
        /// </summary>
        public int nameHash { get { return 0; } }
        public bool loop { get { return false; } }
        public float normalizedTime { get; internal set; }
    }

    /// <summary>One non-looping state, one second long, that runs from when the animator is added or restarted.</summary>
    public sealed class Animator : Behaviour
    {
        public float speed = 1;
        float start = Time.time;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { normalizedTime = Time.time - start }; }
        // as Unity: the default normalizedTime leaves a state that is already current where it is
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!float.IsNegativeInfinity(normalizedTime)) start = Time.time - normalizedTime;
        }
    }

    public sealed class Canvas : Behaviour, INeedsRectTransform
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public bool overrideSorting;
        public int sortingOrder;
    }

    public static class LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        /// <summary>
        /// Only Unity's built-in layer names are known; a layer the project defines gives -1 here,
        /// where Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(builtin, layerName); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public enum HideFlags { None = 0 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGB24 = 3 }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
}
