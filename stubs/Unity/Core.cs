// Stand-in for the Unity engine's object model and player loop (UnityEngine, UnityEngine.SceneManagement):
// objects and components, transforms, script lifecycle by reflection, coroutines, frames and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        string m_name = string.Empty;
        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }

        static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            return aa && ba ? ReferenceEquals(a, b) : aa == ba;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == o as Object; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static void Destroy(Object o) { if (Alive(o)) Engine.destroyQueue.Add(o); }
        /// <summary>
        /// Assets are destroyed here too, unlike Unity, which refuses to destroy assets unless
        /// allowDestroyingAssets is passed.
        /// </summary>
        public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? ((Component)o).gameObject;
            go.keep = true;
        }
        /// <summary>
        /// Only a GameObject built from a prefab by Resources.Load can be cloned, because the copy
        /// is rebuilt from that prefab's JSON; a scene object or a component throws instead, unlike
        /// Unity, which clones any object.
        /// </summary>
        public static Object Instantiate(Object original) { return Prefab.Instantiate((GameObject)original); }

        /// <summary>
        /// Only components are searched, so asking for typeof(GameObject) gives an empty array,
        /// whereas Unity returns the active GameObjects.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Component>();
            foreach (var go in Engine.objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c)) found.Add(c);
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }
    }

    internal interface INeedsRectTransform { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_active = true, keep, isAsset;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (!asset) Engine.objects.Add(this);
        }

        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && !isAsset && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(INeedsRectTransform).IsAssignableFrom(type) || type == typeof(RectTransform)) MakeRectTransform();
            if (type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null && !isAsset)
            {
                Engine.scripts.Add(mb);
                Engine.Refresh(mb);
            }
            return c;
        }

        void MakeRectTransform()
        {
            Transform old = transform;
            if (old is RectTransform) return;
            var r = new RectTransform();
            r.gameObject = this;
            r.CopyFrom(old);
            components[0] = r;
            transform = r;
            old.m_destroyed = true;
        }

        public T GetComponent<T>() { return transform.GetComponent<T>(); }
        public T[] GetComponents<T>() { return transform.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>()
        {
            foreach (var c in gameObject.components)
                if (c is T && !c.m_destroyed) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in gameObject.components)
                if (c is T && !c.m_destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.isAsset) return;
            foreach (var c in t.gameObject.components)
                if (c is T && !c.m_destroyed) list.Add((T)(object)c);
            foreach (var child in t.children) Collect(child, includeInactive, list);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null) Engine.Refresh(mb);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_on, m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // On an inactive GameObject the first step still runs here, and the coroutine is
            // dropped only at the next RunCoroutines; Unity logs an error and runs none of it.
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.Step(c);
            if (!c.done) Engine.coroutines.Add(c);
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal void CopyFrom(Transform old)
        {
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.children[m_parent.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.m_parent = this;
        }

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (m_parent != null) m_parent.children.Remove(this);
            m_parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = Divide(scale, p == null ? Vector3.one : p.lossyScale);
            }
            Engine.RefreshTree(gameObject);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);
        }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, m_localPosition); }
            set { m_localPosition = m_parent == null ? value : Divide(Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position), m_parent.lossyScale); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetAsLastSibling()
        {
            if (m_parent == null) return;
            m_parent.children.Remove(this);
            m_parent.children.Add(this);
        }

        public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.children.IndexOf(this); }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            return Divide(Quaternion.Inverse(rotation) * (world - position), lossyScale);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        Rect ParentRect()
        {
            var p = parent as RectTransform;
            return p == null ? new Rect() : p.rect;
        }

        Vector2 AnchorSize() { return Vector2.Scale(ParentRect().size, anchorMax - anchorMin); }

        // Where the pivot sits in the parent's rect when anchoredPosition is zero.
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return pr.position + Vector2.Scale(pr.size, a);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = AnchorSize() + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set { Vector2 p = value + AnchorReference(); localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = sizeDelta - d;
                anchoredPosition = anchoredPosition + Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = sizeDelta + d;
                anchoredPosition = anchoredPosition + Vector2.Scale(d, pivot);
            }
        }
    }

    /// <summary>The host's side of the stand-in: data paths, frames, quitting.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingScene;
        internal static int frameCount;
        public static bool quitRequested;

        public static void Setup(string dataPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            System.IO.Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Load();
        }

        /// <summary>Runs one frame with the given delta time.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            if (pendingScene != null) LoadPendingScene();
            Time.Advance(deltaTime);
            var snapshot = scripts.ToArray();
            // Only Start, Update and LateUpdate are sent each frame; FixedUpdate and OnGUI, which
            // Unity also calls, never run.
            foreach (var b in snapshot)
                if (b.m_on && !b.m_started && !b.m_destroyed) { b.m_started = true; Send(b, "Start"); }
            foreach (var b in snapshot)
                if (b.m_on && b.m_started && !b.m_destroyed) Send(b, "Update");
            RunCoroutines(false);
            foreach (var b in snapshot)
                if (b.m_on && b.m_started && !b.m_destroyed) Send(b, "LateUpdate");
            foreach (var s in UI.CanvasScaler.all.ToArray()) s.UpdateSize();
            RunCoroutines(true);
            var queue = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (var o in queue) DestroyNow(o);
        }

        /// <summary>Ends the game as quitting does: everything is destroyed and PlayerPrefs saved.</summary>
        public static void Quit()
        {
            // No OnApplicationQuit is sent before the objects are torn down, unlike quitting in
            // Unity.
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            if (Application.persistentDataPath != null) PlayerPrefs.Save();
            destroyQueue.Clear();
            coroutines.Clear();
            pendingScene = null;
            quitRequested = false;
            SceneManager.Reset();
            Time.Reset();
        }

        static void LoadPendingScene()
        {
            string scene = pendingScene;
            pendingScene = null;
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.keep) DestroyNow(go);
            // No scene content is loaded: root objects without DontDestroyOnLoad are destroyed and
            // only sceneLoaded is raised, whereas Unity builds the new scene's objects.
            SceneManager.Loaded(scene);
        }

        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m;
            string key = b.GetType().FullName + "." + message;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            // Only parameterless methods are found, and their return value is dropped, so an
            // IEnumerator Start does not run as a coroutine as it does in Unity.
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Refresh(MonoBehaviour b)
        {
            if (b.m_destroyed || b.gameObject.isAsset) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.m_awoken) { b.m_awoken = true; Send(b, "Awake"); }
            bool on = active && b.m_enabled && b.m_awoken && !b.m_destroyed;
            if (on != b.m_on)
            {
                b.m_on = on;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Refresh(b);
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            var go = o as GameObject;
            if (go != null)
            {
                foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) DestroyScript(b);
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (var c in t.gameObject.components) c.m_destroyed = true;
                    t.gameObject.m_destroyed = true;
                    objects.Remove(t.gameObject);
                }
                if (go.transform.m_parent != null) go.transform.m_parent.children.Remove(go.transform);
                return;
            }
            var mb = o as MonoBehaviour;
            if (mb != null) DestroyScript(mb);
            var comp = o as Component;
            if (comp != null) comp.gameObject.components.Remove(comp);
            o.m_destroyed = true;
        }

        static void DestroyScript(MonoBehaviour b)
        {
            if (b.m_destroyed) return;
            if (b.m_on) { b.m_on = false; Send(b, "OnDisable"); }
            if (b.m_awoken) Send(b, "OnDestroy");
            b.m_destroyed = true;
            scripts.Remove(b);
        }

        internal static void Step(Coroutine c)
        {
            c.frame = frameCount;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!moved) { c.stack.Pop(); continue; }
                var nested = top.Current as IEnumerator;
                if (nested != null) { c.stack.Push(nested); continue; }
                c.wait = top.Current;
                var w = c.wait as WaitForSeconds;
                if (w != null) c.resumeAt = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || c.frame == frameCount) return false;
            if (c.wait is WaitForSeconds) return Time.time >= c.resumeAt;
            if (c.wait is WWW) return ((WWW)c.wait).isDone;
            if (c.wait is Coroutine) return ((Coroutine)c.wait).done;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.owner.m_destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (Ready(c, endOfFrame)) Step(c);
                if (c.done) coroutines.Remove(c);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        static Scene active;

        public static Scene GetActiveScene() { return active; }

        /// <summary>Takes effect at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }

        internal static void Loaded(string sceneName)
        {
            active = new Scene { name = sceneName };
            if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Single);
        }

        internal static void Reset() { sceneLoaded = null; active = new Scene(); }
    }
}
