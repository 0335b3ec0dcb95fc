/*
 * Builds and runs one persistent UI root: a camera, a screen-space canvas, and one child container
 * per scene group, into which scene prefabs are instantiated. FindOrOpenScene does one of three
 * things: it reuses an open scene, revives a cached one, or creates a new one and loads its
 * prefab. CloseScene moves a scene into the cache or drops it. Opened scenes are kept sorted by a
 * canvas sorting order that ResetGroupOrder derives from group and sibling index. Update ticks
 * them in that order, and pointer and drag events visit them from the topmost down until one has
 * InterruptEvent set. CreateUIRootStructure must run before any scene opens, because loading
 * parents prefabs under the containers it builds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Implements the EventSystem drag and pointer handler interfaces so each such event can be
    /// forwarded to the opened scenes.
    /// </summary>
    public class UIManager : MonoBehaviour ,IBeginDragHandler,IDragHandler,IEndDragHandler,IPointerUpHandler,IPointerDownHandler
    {
        /// <summary>
        /// Public static field, so it can be read without triggering creation; Instance fills it
        /// lazily.
        /// </summary>
        public static UIManager _inst;

        /// <summary>
        /// Reference resolution for the CanvasScaler; Update also compares the root size with it
        /// and derives ratioWithScreen from its height.
        /// </summary>
        static readonly Vector2 DEF_UI_SIZE = new Vector2(1080, 1920);

        public delegate GameObject dlgtLoadUIPrefab(string path);
        /// <summary>
        /// Index of the "UI" layer, looked up when Instance first creates the root and used for the
        /// camera culling mask and the group objects.
        /// </summary>
        private static int uiLayer;
        /// <summary>
        /// Optional prefab loader; when null, LoadUIGameObject falls back to Resources.Load plus
        /// Instantiate.
        /// </summary>
        public dlgtLoadUIPrefab uiLoader;
        /// <summary>
        /// One container per SceneGroup, indexed by the enum's integer value; filled by
        /// CreateUIRootStructure.
        /// </summary>
        private Transform[] arrSceneGroupRoot;
        private bool hasCreate = false;
        /// <summary>
        /// Invoked from Update when the canvas size first settles, then cleared so it runs once.
        /// </summary>
        public VoidCallback onInitFinish;
        /// <summary>
        /// Closed scenes whose DestroyWhenClose is false; their objects stay in the group container
        /// at scale zero until FindOrOpenScene moves them back.
        /// </summary>
        private List<UIScene> listCachedScene = new List<UIScene>();
        /// <summary>
        /// Kept in ascending canvas sorting order by SortOpenedScene, so the last entry is the
        /// topmost scene.
        /// </summary>
        private List<UIScene> listOpenedScene = new List<UIScene>();

        public static UIManager Instance
        {
            get
            {
                // The first access creates a "[UIRoot]" object on the UI layer that survives scene
                // loads and attaches the manager to it; camera and canvas come later from
                // CreateUIRootStructure.
                if (_inst == null)
                {
                    var goRoot = new GameObject("[UIRoot]");

                    uiLayer = LayerMask.NameToLayer("UI");
                    goRoot.layer = uiLayer;
                    DontDestroyOnLoad(goRoot);

                    goRoot.transform.localPosition = Vector3.zero;
                    _inst = goRoot.AddComponent<UIManager>();
                }
                return _inst;
            }
        }


        public void CreateUIRootStructure()
        {
            // Guard so repeated calls do not add a second camera, canvas and set of containers.
            if (hasCreate)
            {
                return;
            }
            hasCreate = true;

            // Stored once for uiMousePosition; it is not updated if the screen size changes later.
            halfScreenSize = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
            // The camera lives on the root object, renders only the UI layer (1<<uiLayer), and
            // clears depth only, so it draws over cameras with lower depth.
            uiCamera = gameObject.AddComponent<Camera>();
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = 5;
            uiCamera.depth = 10;
            uiCamera.clearFlags = CameraClearFlags.Depth;
            uiCamera.cullingMask = 1<<uiLayer;
            uiCamera.allowMSAA = false;

            // "[Groups]" holds the EventSystem, the input module and the single root canvas,
            // rendered through uiCamera.
            var goGroups = new GameObject("[Groups]");
            goGroups.transform.parent = transform;
            goGroups.AddComponent<EventSystem>();
            goGroups.AddComponent<StandaloneInputModule>();
            var canvas = goGroups.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = uiCamera;


            // Seven containers are made for indices 0..6 cast to SceneGroup, each named after that
            // value; GetGroupRoot and LoadUIGameObject index the array by the same cast, so a
            // group outside that range is out of bounds.
            int count = 7;
            goGroups.AddComponent<GraphicRaycaster>();
            var scaler = goGroups.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = DEF_UI_SIZE;
            // Expand scales by the smaller screen-to-reference ratio, so the root ends up at least
            // 1080x1920 with one axis exactly equal; Update relies on this.
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

            rootTrans = goGroups.transform as RectTransform;
            arrSceneGroupRoot = new Transform[count];
            // Each container is stretched over the whole canvas with zero offsets, so scenes
            // parented to it fill the screen.
            for (int i = 0; i < count; i++)
            {
                goGroups = new GameObject(((SceneGroup)i).ToString());
                goGroups.layer = uiLayer;
                var trans = goGroups.AddComponent<RectTransform>();
                trans.SetParent(rootTrans);
                trans.localPosition = Vector3.zero;
                trans.localScale = Vector3.one;
                trans.anchorMin = Vector2.zero;
                trans.anchorMax = Vector2.one;
                trans.sizeDelta = Vector2.zero;
                trans.anchoredPosition3D = Vector3.zero;
                trans.offsetMax = trans.offsetMin = Vector2.zero;
                arrSceneGroupRoot[i] = goGroups.transform;
            }

        }

        public RectTransform rootTrans { get; private set; }
        public Camera uiCamera { get; private set; }
        public Vector2 fullScreenSize { get; private set; }
        /// <summary>
        /// Reference height divided by Screen.height, set by Update; zero until then.
        /// </summary>
        public float ratioWithScreen { get; private set; }
        public Vector3 uiMousePosition
        {
            get
            {
                // Mouse offset from screen centre in reference units. On a 960-pixel-tall screen
                // the ratio is 1920/960 = 2, so a point 100 px right of centre gives x = 200.
                return (Input.mousePosition - halfScreenSize) * ratioWithScreen;
            }
        }

        Vector3 halfScreenSize;
        bool hasSetSizeDelta = false;
        /// <summary>
        /// Source of sceneIds; static and only incremented, so ids are never reused in the process.
        /// </summary>
        static int soleSceneId = 0;
        void Update()
        {
            // The scaler sizes the root on a later frame, so this waits until one axis equals the
            // reference size before recording the size and ratio and firing onInitFinish.
            if (!hasSetSizeDelta && rootTrans != null &&
                (Mathf.Abs(rootTrans.sizeDelta.x - DEF_UI_SIZE.x) < 0.1f ||
                Mathf.Abs(rootTrans.sizeDelta.y - DEF_UI_SIZE.y) < 0.1f)
                )
            {
                hasSetSizeDelta = true;
                fullScreenSize = rootTrans.sizeDelta;
                ratioWithScreen = DEF_UI_SIZE.y / Screen.height;


                if (onInitFinish != null)
                {
                    onInitFinish();
                }
                onInitFinish = null;
            }



            // Opened scenes tick in list order, lowest sorting order first.
            float delta = Time.deltaTime;
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                listOpenedScene[i]._Tick(delta);
            }
        }

        void LateUpdate()
        {
            // Cleared at the end of every frame, so lastClickGameObject is only readable in the
            // frame the pointer-up was handled.
            lastClickGameObject = null;
        }


        public bool isPointerOverUI
        {
            get
            {
                // Requires a current EventSystem, such as the one CreateUIRootStructure adds.
                return EventSystem.current.IsPointerOverGameObject();
            }
        }

        /// <summary>
        /// Count of raycast hits at a screen position, read from the shared list that
        /// GetOverUITargets refills.
        /// </summary>
        public int GetOverUICount(Vector2 pos)
        {
            GetOverUITargets(pos);
            return list.Count;
        }

        /// <summary>
        /// Reused across calls, so the list returned by GetOverUITargets is overwritten by the next
        /// call.
        /// </summary>
        PointerEventData eventData;
        List<RaycastResult> list;
        public List<RaycastResult> GetOverUITargets(Vector2 pos)
        {
            if (eventData == null)
            {
                eventData = new PointerEventData(EventSystem.current);
            }
            eventData.pressPosition = pos;
            eventData.position = pos;
            if (list == null)
            {
                list = new List<RaycastResult>();
            }
            list.Clear();
            // Gathers hits from every active raycaster at pos into the shared list.
            EventSystem.current.RaycastAll(eventData, list);
            return list;
        }

        public GameObject lastClickGameObject { get; private set; }
        /// <summary>
        /// Scenes are visited from topmost to lowest. InterruptEvent is read before the scene's
        /// handler runs, so that scene still gets the event, and the walk stops after it. The other
        /// drag and pointer methods below follow the same pattern.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {

            for (int i = listOpenedScene.Count - 1; i >= 0; i--)
            {
                var trigger = listOpenedScene[i].InterruptEvent;
                listOpenedScene[i]._OnBeginDrag(eventData);
                if (trigger)
                    break;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            for (int i = listOpenedScene.Count - 1; i >= 0; i--)
            {
                var trigger = listOpenedScene[i].InterruptEvent;
                listOpenedScene[i]._OnDrag(eventData);
                if (trigger)
                    break;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            for (int i = listOpenedScene.Count - 1; i >= 0; i--)
            {
                var trigger = listOpenedScene[i].InterruptEvent;
                listOpenedScene[i]._OnEndDrag(eventData);
                if (trigger)
                    break;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Only a release that was no drag and still counts as a click records the object under
            // the pointer.
            if (!eventData.dragging && eventData.eligibleForClick)
            {
                lastClickGameObject = eventData.pointerEnter;
            }
            for (int i = listOpenedScene.Count - 1; i >= 0; i--)
            {
                var trigger = listOpenedScene[i].InterruptEvent;
                listOpenedScene[i]._OnPointerUp(eventData);
                if (trigger)
                    break;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            for (int i = listOpenedScene.Count - 1; i >= 0; i--)
            {
                var trigger = listOpenedScene[i].InterruptEvent;
                listOpenedScene[i]._OnPointerDown(eventData);
                if (trigger)
                    break;
            }
        }


        /// <summary>
        /// Linear search of opened scenes only; cached or closed scenes give null.
        /// </summary>
        UIScene FindScene(int sceneId)
        {
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                if (listOpenedScene[i].sceneId == sceneId)
                    return listOpenedScene[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first open T in list order, which is the lowest sorting order if several
        /// exist.
        /// </summary>
        public T FindScene<T>() where T:UIScene
        {
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                if (listOpenedScene[i] is T)
                    return listOpenedScene[i] as T;
            }
            return null;
        }

        T FindSceneFromCache<T>() where T : UIScene
        {
            for (int i = 0; i < listCachedScene.Count; i++)
            {
                if (listCachedScene[i] is T)
                    return listCachedScene[i] as T;
            }
            return null;
        }

        /// <summary>
        /// In every path, closeGroupOther first closes the other scenes of the same group, and
        /// ResetGroupOrder then recomputes sorting orders so the returned scene ends up topmost in
        /// its group.
        /// </summary>
        public T FindOrOpenScene<T>(bool sync=true, bool closeGroupOther=false) where T : UIScene, new()
        {
            var scene = FindScene<T>();
            if (scene != null)
            {
                if (closeGroupOther)
                    CloseAllExcept<T>(scene.Group);
                // The last sibling index in the container becomes the highest sorting order in
                // ResetGroupOrder.
                scene._rootTransform.SetAsLastSibling();
                ResetGroupOrder(scene.Group);
                return scene;
            }
            scene = FindSceneFromCache<T>();
            if (scene != null)
            {
                if (closeGroupOther) CloseAllExcept<T>(scene.Group);
                listOpenedScene.Add(scene);
                listCachedScene.Remove(scene);
                scene._rootTransform.SetAsLastSibling();
                // Restores scale one and calls OnReappear, undoing CloseSelf's hiding.
                scene.SetReappear();
                ResetGroupOrder(scene.Group);
                return scene;
            }

            scene = new T();
            if (closeGroupOther) CloseAllExcept<T>(scene.Group);
            scene.sceneId = soleSceneId++;
            // The scene must be in the opened list before loading, because LoadUIGameObject finds
            // it there by sceneId to pick its container.
            listOpenedScene.Add(scene);

            // SetParent there appends the new object as the container's last child, so it also
            // lands on top.
            LoadUIGameObject(scene.PrefabPath, scene.sceneId, sync);

            ResetGroupOrder(scene.Group);
            return scene;
        }

        /// <summary>
        /// A second close is ignored via HasClosed. Scenes that are not destroyed go to the cache,
        /// and CloseSelf then destroys or hides the object.
        /// </summary>
        public void CloseScene(UIScene scene)
        {
            if (scene.HasClosed)
                return;
            listOpenedScene.Remove(scene);
            if (!scene.DestroyWhenClose)
                listCachedScene.Add(scene);

            scene.CloseSelf();
        }

        /// <summary>
        /// Closes only the first open T found.
        /// </summary>
        public void CloseScene<T>() where T:UIScene
        {
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                if (listOpenedScene[i] is T)
                {
                    CloseScene(listOpenedScene[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// CloseScene removes the entry, so i steps back and the scene shifted into slot i is still
        /// checked. For [A(g1), B(g1), C(g2)] with groups {g1}, A closes at i = 0, B moves to slot
        /// 0 and closes, and C stays.
        /// </summary>
        public void CloseScene(params SceneGroup[]groups)
        {
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                bool pass = false;
                for (int j = 0; j < groups.Length; j++)
                {
                    if (groups[j] == listOpenedScene[i].Group)
                    {
                        pass = true;
                        break;
                    }
                }
                if (pass)
                {
                    CloseScene(listOpenedScene[i]);
                    i -= 1;
                }
            }
        }

        /// <summary>
        /// Relies on CloseScene removing the first entry each time until the list is empty.
        /// </summary>
        public void CloseAll()
        {
            while (listOpenedScene.Count > 0)
                CloseScene(listOpenedScene[0]);
        }

        public int CountInGroup(SceneGroup group)
        {
            var n = 0;
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                if (listOpenedScene[i].Group != group)
                    continue;
                n += 1;
            }
            return n;
        }

        public Transform GetGroupRoot(SceneGroup group)
        {
            // Requires CreateUIRootStructure to have filled the array.
            return arrSceneGroupRoot[(int)group];
        }

        public void CloseAllExcept<T>(SceneGroup group) where T:UIScene
        {
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                // Skips scenes of other groups and every instance of T; i steps back after a
                // removal for the same reason as in CloseScene(groups).
                if (listOpenedScene[i].Group != group || listOpenedScene[i] is T)
                    continue;
                CloseScene(listOpenedScene[i]);
                i -= 1;
            }
        }
        /// <summary>
        /// Sets each open scene of the group to order 1000 × group + 50 × sibling index. For group
        /// 2, index 2 gives 2000 + 100 = 2100. Cached scenes stay children and still take sibling
        /// indexes. A group stays below the next group's base only while it has fewer than 20
        /// children.
        /// </summary>
        void ResetGroupOrder(SceneGroup group)
        {
            var plus = 1000 * (int)group;
            for (int i = 0; i < listOpenedScene.Count; i++)
            {
                if (listOpenedScene[i].Group != group)
                    continue;
                listOpenedScene[i].canvas.overrideSorting = true;
                var order = plus + 50 * listOpenedScene[i]._rootTransform.GetSiblingIndex();
                // Only a changed order notifies the scene.
                if (listOpenedScene[i].canvas.sortingOrder != order)
                {
                    listOpenedScene[i].canvas.sortingOrder = order;
                    listOpenedScene[i]._OnSortingOrderChange();
                }
            }
            // Re-sorts the whole opened list, because event and tick order depend on it.
            SortOpenedScene();
        }

        /// <summary>
        /// Bubble sort ascending by sortingOrder; it swaps only on strictly greater, so scenes with
        /// equal orders keep their relative order.
        /// </summary>
        void SortOpenedScene()
        {
            for (int i = listOpenedScene.Count - 1; i > 0; i--)
            {
                for (int j = 0; j < i; j++)
                {
                    if (listOpenedScene[j].canvas.sortingOrder > listOpenedScene[j + 1].canvas.sortingOrder)
                    {
                        UIScene temp = listOpenedScene[j];
                        listOpenedScene[j] = listOpenedScene[j + 1];
                        listOpenedScene[j + 1] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Loads synchronously through uiLoader or Resources, then parents the object under the
        /// scene's group container and binds it, which calls OnUIResLoaded before FindOrOpenScene
        /// returns.
        /// </summary>
        void LoadUIGameObject(string resourcePath, int sceneId, bool sync)
        {
            GameObject go = null;

            if (uiLoader != null)
            {
                go = uiLoader(resourcePath);
            }
            else
            {
                var prefab = Resources.Load(resourcePath);
                go = (GameObject)GameObject.Instantiate(prefab);
            }

            var scene = FindScene(sceneId);
            // SetParent keeps world position here; SetUIGameObject then resets anchors, position
            // and scale relative to the container.
            go.transform.SetParent(arrSceneGroupRoot[(int)scene.Group]);
            scene.SetUIGameObject(go);
        }

        public Vector2 ScreenToUIPoint(Vector2 screenPoint)
        {
            Vector2 localPoint;
            // Result is relative to the root canvas pivot, converted through uiCamera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootTrans, screenPoint, uiCamera, out localPoint);
            return localPoint;
        }

        public Rect GetRectInRoot(RectTransform rectTrans)
        {
            // Projects the element's pivot to the screen and then into root space. Adding
            // rect.position, the lower-left corner relative to the pivot, gives the Rect's corner.
            var screenPos = RectTransformUtility.WorldToScreenPoint(uiCamera, rectTrans.position);
            return new Rect() { position = (ScreenToUIPoint(screenPos) + rectTrans.rect.position), size = rectTrans.rect.size };
        }
    }
}
