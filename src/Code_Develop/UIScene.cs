/*
 * Base class for one UI screen run by UIManager. Subclasses override PrefabPath, Group, the
 * behaviour flags and the protected hooks. UIManager calls the internal underscore methods, which
 * forward to those hooks. It also calls SetUIGameObject once the prefab exists, SetReappear when
 * reviving from cache, and CloseSelf on close. The root transform, object and canvas are null
 * until SetUIGameObject runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class UIScene
    {
        /// <summary>
        /// Assigned by UIManager from its process-wide counter and used to find the scene while its
        /// prefab loads.
        /// </summary>
        internal int sceneId;
        internal RectTransform _rootTransform { get { return rootTransform; } }
        protected RectTransform rootTransform { get; private set; }
        protected GameObject rootGameObject { get; private set; }
        protected bool HasLoaded { get; private set; }
        public bool HasClosed { get; internal set; }
        /// <summary>
        /// Found on or added to the prefab root; UIManager sets overrideSorting and sortingOrder on
        /// it.
        /// </summary>
        internal Canvas canvas;

        /// <summary>
        /// Path handed to UIManager.uiLoader or Resources.Load.
        /// </summary>
        public virtual string PrefabPath { get { return string.Empty; } }
        public virtual SceneGroup Group { get { return SceneGroup.FIRST; } }

        public virtual bool MaskAble { get { return Group == SceneGroup.FIRST; } }
        /// <summary>
        /// False keeps the instance in UIManager's cache after close, with its object hidden at
        /// scale zero.
        /// </summary>
        public virtual bool DestroyWhenClose { get { return true; } }
        /// <summary>
        /// True stops UIManager passing pointer and drag events to scenes below this one; this
        /// scene still receives them.
        /// </summary>
        public virtual bool InterruptEvent { get { return true; } }

        protected virtual void OnUIResLoaded() { }
        protected virtual void OnReappear() { }
        protected virtual void OnClose() { }

        /// <summary>
        /// Called only by UIManager; each forwards to the matching protected virtual below.
        /// </summary>
        internal virtual void _Tick(float delta) { Tick(delta); }
        internal virtual void _OnBeginDrag(PointerEventData eventData) { OnBeginDrag(eventData); }
        internal virtual void _OnDrag(PointerEventData eventData) { OnDrag(eventData); }
        internal virtual void _OnEndDrag(PointerEventData eventData) { OnEndDrag(eventData); }
        internal virtual void _OnPointerUp(PointerEventData eventData) { OnPointerUp(eventData); }
        internal virtual void _OnPointerDown(PointerEventData eventData) { OnPointerDown(eventData); }

        protected virtual void Tick(float delta) { }
        protected virtual void OnBeginDrag(PointerEventData eventData) { }
        protected virtual void OnDrag(PointerEventData eventData) { }
        protected virtual void OnEndDrag(PointerEventData eventData) { }
        protected virtual void OnPointerUp(PointerEventData eventData) { }
        protected virtual void OnPointerDown(PointerEventData eventData) { }

        internal virtual void _OnSortingOrderChange() { OnSortingOrderChange(); }
        protected virtual void OnSortingOrderChange(){ }

        internal void SetUIGameObject(GameObject go)
        {
            // A second call is logged and ignored, so the first object stays bound.
            if(rootGameObject != null)
            {
                Debug.LogError("invoke SetUIGameObject method repeat");
                return;
            }
            rootGameObject = go;
            rootGameObject.SetActive(true);
            rootTransform = go.transform as RectTransform;
            // Stretches the root over its group container with zero offsets.
            rootTransform.anchorMin = Vector3.zero;
            rootTransform.anchorMax = Vector3.one;
            rootTransform.localPosition = Vector3.zero;
            rootTransform.localScale = Vector3.one;
            rootTransform.anchoredPosition = Vector2.zero;
            rootTransform.offsetMax = rootTransform.offsetMin = Vector2.zero;

            // A scene needs its own Canvas so its sorting order can be overridden, and its own
            // GraphicRaycaster so its graphics still receive raycasts under that nested canvas.
            canvas = go.GetComponent<Canvas>();
            if(canvas == null)
            {
                canvas = go.AddComponent<Canvas>();
            }
            if(go.GetComponent<GraphicRaycaster>()==null)
                go.AddComponent<GraphicRaycaster>();

            HasLoaded = true;
            HasClosed = false;
            OnUIResLoaded();
        }

        internal void SetReappear()
        {
            // Undoes the scale-zero hiding done by CloseSelf.
            rootTransform.localScale = Vector3.one;
            HasLoaded = true;
            HasClosed = false;
            OnReappear();
        }

        internal void CloseSelf()
        {
            HasClosed = true;
            // OnClose runs before the object is destroyed or hidden, so overrides can still reach
            // it.
            OnClose();

            if (DestroyWhenClose)
            {
                GameObject.DestroyImmediate(rootGameObject);
            }
            else
            {
                rootTransform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Copies the scene's canvas order plus addNum onto every particle and mesh renderer under
        /// transform. The value is copied, not linked, so it goes stale when ResetGroupOrder
        /// changes the canvas order.
        /// </summary>
        protected static void AlignSortingOrderWithScene(Transform transform, UIScene scene, int addNum=0)
        {
            var particles = transform.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                var rr = particles[i].GetComponent<Renderer>();
                if(rr!=null)
                    rr.sortingOrder = scene.canvas.sortingOrder+addNum;
            }

            var meshs = transform.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshs.Length; i++)
            {
                meshs[i].sortingOrder = scene.canvas.sortingOrder + addNum;
            }
        }
    }
}
