// Stand-in for the Unity engine (not the engine): the UI pieces the game touches: Canvas,
// RectTransform and the UnityEngine.UI components, plain holders of what is set. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The Transform of a UI object, which also keeps the rectangle's size.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Where the ray from cam through screenPoint meets the rect's plane, in the rect's local
        /// space. False (and zero) when the ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam.ScreenPointToRay(screenPoint);
            float dist;
            if (!new Plane(rect.forward, rect.position).Raycast(ray, out dist)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(dist));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Text : UIBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Image : UIBehaviour { }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class InputField : UIBehaviour, IPointerClickHandler
    {
        public string text { get; set; } = "";
        /// <summary>Unity starts editing the field here; typing is not modelled, the game sets text itself.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
