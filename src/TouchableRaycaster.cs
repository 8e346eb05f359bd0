/*
 * Raycaster for UI pointer events that tests only graphics registered in TouchableRegistry and
 * drawn on this canvas. For each event it rejects pointers outside the viewport, finds the nearest
 * blocking 3D or 2D physics hit when blocking is enabled, gathers registered graphics under the
 * pointer deepest first, then drops reversed ones, those behind the camera and those at or beyond
 * the blocking hit. Survivors are appended as RaycastResults carrying this canvas's sorting layer
 * and order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TouchableRaycaster : GraphicRaycaster
{
    /// <summary>
    /// Reused buffer, cleared at the start of every Raycast call.
    /// </summary>
    List<Graphic> m_RaycastResults = new List<Graphic>();

    private Canvas m_myCanvas;
    private static readonly List<Graphic> s_SortedGraphics = new List<Graphic>();
    /// <summary>
    /// Looked up once and cached; without a Canvas on this object it stays null and Raycast returns
    /// immediately.
    /// </summary>
    private Canvas canvas
    {
        get
        {
            if (m_myCanvas != null)
            {
                return m_myCanvas;
            }

            m_myCanvas = GetComponent<Canvas>();
            return m_myCanvas;
        }
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        if (canvas == null)
        {
            return;
        }

        Vector2 viewportPosition;

        if (eventCamera == null)
        {
            // Without a camera the position is scaled by the screen size: (960, 540) on a
            // 1920x1080 screen gives (0.5, 0.5).
            viewportPosition = new Vector2(eventData.position.x / Screen.width, eventData.position.y / Screen.height);
        }
        else
        {
            viewportPosition = eventCamera.ScreenToViewportPoint(eventData.position);
        }

        if (viewportPosition.x < 0f || viewportPosition.x > 1f || viewportPosition.y < 0f || viewportPosition.y > 1f)
        {
            return;
        }

        // Starts unbounded, so with no blocking hit every graphic passes the distance check.
        float hitDistance = float.MaxValue;

        Ray ray = new Ray();

        if (eventCamera != null)
        {
            ray = eventCamera.ScreenPointToRay(eventData.position);
        }

        if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && blockingObjects != BlockingObjects.None)
        {
            // Length for the physics casts: the camera's clip range, or 100 units when there is no
            // camera.
            float distanceToClipPlane = 100.0f;

            if (eventCamera != null)
            {
                distanceToClipPlane = eventCamera.farClipPlane - eventCamera.nearClipPlane;
            }

            if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All)
            {
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, distanceToClipPlane, m_BlockingMask))
                {
                    hitDistance = hit.distance;
                }
            }

            if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All)
            {
                RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, distanceToClipPlane, m_BlockingMask);

                if (hit.collider != null)
                {
                    // The 2D hit reports a fraction of the cast length, so it is scaled back to a
                    // distance: 0.25 of 100 gives 25.
                    hitDistance = hit.fraction * distanceToClipPlane;
                }
            }
        }

        m_RaycastResults.Clear();
        Raycast(canvas, eventCamera, eventData.position, m_RaycastResults);

        for (int index = 0; index < m_RaycastResults.Count; index++)
        {
            GameObject go = m_RaycastResults[index].gameObject;
            bool appendGraphic = true;

            // A graphic counts as reversed when its forward axis points away from the camera's
            // forward, or from world forward without a camera.
            if (ignoreReversedGraphics)
            {
                if (eventCamera == null)
                {
                    Vector3 dir = go.transform.rotation * Vector3.forward;
                    appendGraphic = Vector3.Dot(Vector3.forward, dir) > 0;
                }
                else
                {
                    Vector3 cameraForward = eventCamera.transform.rotation * Vector3.forward;
                    Vector3 dir = go.transform.rotation * Vector3.forward;
                    appendGraphic = Vector3.Dot(cameraForward, dir) > 0;
                }
            }

            if (appendGraphic)
            {
                float distance = 0;

                if (eventCamera == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    distance = 0;
                }
                else
                {
                    Transform trans = go.transform;
                    Vector3 transForward = trans.forward;
                    // Distance along the ray to the graphic's plane, from the ray-plane
                    // intersection formula.
                    distance = (Vector3.Dot(transForward, trans.position - ray.origin) / Vector3.Dot(transForward, ray.direction));

                    // Check to see if the go is behind the camera.
                    if (distance < 0)
                    {
                        continue;
                    }
                }

                // Graphics at or beyond the nearest blocking physics hit are hidden by it.
                if (distance >= hitDistance)
                {
                    continue;
                }

                // index records the result's position in the shared list, which may already hold
                // results from other raycasters.
                var castResult = new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = eventData.position,

                    index = resultAppendList.Count,
                    depth = m_RaycastResults[index].depth,
                    sortingLayer = canvas.sortingLayerID,
                    sortingOrder = canvas.sortingOrder
                };
                resultAppendList.Add(castResult);
            }
        }
    }
    /// <summary>
    /// Static helper that fills results with the canvas's registered graphics under the pointer, deepest first.
    /// </summary>
    private static void Raycast(Canvas canvas, Camera eventCamera, Vector2 pointerPosition, List<Graphic> results)
    {
        // Only registered Touchables are examined, so a Graphic that is not registered can never
        // be hit by this raycaster.
        List<Touchable> touchables = TouchableRegistry.Instance.Touchables;

        for (int i = 0; i < touchables.Count; ++i)
        {
            Graphic graphic = touchables[i];

            // -1 means it hasn't been processed by the canvas, which means it isn't actually drawn;
            // another canvas's graphics are left to that canvas's raycaster
            if (graphic.canvas != canvas || graphic.depth == -1 || !graphic.raycastTarget)
                continue;

            if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, eventCamera))
                continue;

            if (graphic.Raycast(pointerPosition, eventCamera))
            {
                // s_SortedGraphics is a static buffer shared by all instances; it is cleared at
                // the end so each call starts empty.
                s_SortedGraphics.Add(graphic);
            }
        }

        // Descending depth puts the topmost graphic first, e.g. depth 5 before depth 2.
        s_SortedGraphics.Sort((g1, g2) => g2.depth.CompareTo(g1.depth));

        for (int i = 0; i < s_SortedGraphics.Count; ++i)
            results.Add(s_SortedGraphics[i]);

        s_SortedGraphics.Clear();
    }
}
