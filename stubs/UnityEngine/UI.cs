// Stand-in for the Unity engine (UnityEngine.EventSystems, UnityEngine.UI): UI components as plain data, nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    // Where the pointer is, in screen pixels.
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public Vector2 screenPosition;
        public int index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        // The drawing order under its canvas (depth first through the hierarchy, later is in front), or -1 when
        // no canvas draws it (no canvas above it, or the graphic inactive or disabled).
        public int depth
        {
            get
            {
                Canvas c = canvas;
                return c == null || !isActiveAndEnabled ? -1 : System.Array.IndexOf(c.GetComponentsInChildren<Graphic>(), this);
            }
        }

        // Marks the graphic for redrawing; nothing is drawn, so there is nothing to do.
        public virtual void SetAllDirty() { }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera) =>
            isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

    public abstract class MaskableGraphic : Graphic { }

    // What the label shows; the start's `show` prints it.
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        Sprite m_overrideSprite;

        public Sprite sprite { get; set; }

        // Shown instead of sprite while set; reading it gives the sprite shown.
        public Sprite overrideSprite
        {
            get { return m_overrideSprite != null ? m_overrideSprite : sprite; }
            set { m_overrideSprite = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    // Finds the graphics of its canvas under the pointer, frontmost first. Nothing blocks them (no physics scene).
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }

        protected LayerMask m_BlockingMask = -1;
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;

        // None for an overlay canvas, else the canvas's camera.
        public override Camera eventCamera
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null) return;
            Camera cam = eventCamera;
            var hits = c.GetComponentsInChildren<Graphic>().Where(g => g.raycastTarget && g.depth != -1 && g.Raycast(eventData.position, cam));
            foreach (Graphic g in hits.OrderByDescending(g => g.depth))
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position,
                    index = resultAppendList.Count, depth = g.depth, sortingLayer = c.sortingLayerID, sortingOrder = c.sortingOrder });
        }
    }
}
