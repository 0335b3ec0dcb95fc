// Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Sprites):
// graphics keep their values, buttons invoke their listeners, a CanvasScaler sizes its canvas at the end of a frame.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour, INeedsRectTransform { }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        Sprite m_override;
        public Sprite overrideSprite { get { return m_override != null ? m_override : sprite; } set { m_override = value; } }
        public float fillAmount = 1;
    }

    public class Selectable : Behaviour, INeedsRectTransform
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public sealed class GraphicRaycaster : Behaviour, INeedsRectTransform { }

    /// <summary>Sizes its canvas's RectTransform at the end of each frame, as Unity's canvas update does.</summary>
    public sealed class CanvasScaler : Behaviour, INeedsRectTransform
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        internal static readonly List<CanvasScaler> all = new List<CanvasScaler>();
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode;

        public CanvasScaler() { all.Add(this); }

        internal void UpdateSize()
        {
            if (!this) { all.Remove(this); return; }
            if (!isActiveAndEnabled || uiScaleMode != ScaleMode.ScaleWithScreenSize) return;
            float sx = Screen.width / referenceResolution.x, sy = Screen.height / referenceResolution.y;
            // MatchWidthOrHeight falls through to Max here, so it acts like Shrink, unlike Unity,
            // which blends width and height by matchWidthOrHeight. On the 1080 by 1920 screen with
            // the default 800 by 600 reference, sx is 1.35 and sy 3.2, so scale is 3.2 and the
            // canvas becomes 337.5 by 600.
            float scale = screenMatchMode == ScreenMatchMode.Expand ? System.Math.Min(sx, sy) : System.Math.Max(sx, sy);
            var rt = (RectTransform)transform;
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rt.localScale = Vector3.one * scale;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        static EventSystem s_current;
        public static EventSystem current { get { return s_current; } }

        public EventSystem() { if (!s_current) s_current = this; }

        public bool IsPointerOverGameObject()
        {
            var list = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, list);
            return list.Count > 0;
        }

        /// <summary>Every visible graphic whose rect holds the pointer's position.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Hits come in Engine.objects order without sorting, unlike Unity, which sorts raycast
            // results by depth.
            foreach (var go in Engine.objects)
            {
                var g = go.GetComponent<UI.Graphic>();
                if (g == null || !go.activeInHierarchy) continue;
                Vector2 local;
                var rt = (RectTransform)go.transform;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out local);
                if (rt.rect.Contains(local)) raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }
    }

    public sealed class StandaloneInputModule : Behaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
}

namespace UnityEngine.Sprites
{
    /// <summary>StartScene names this namespace; it calls nothing in it.</summary>
    public static class DataUtility { }
}
