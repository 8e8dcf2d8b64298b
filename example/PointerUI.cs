// The front end's pointer UI, built in code as its scene file would hold it: the Merge event system
// (MergeInputModule, the gaze pointer at the centre of the view; the headset's screen taps are
// submit and cancel), a debug panel straight ahead with a drag tab, a resize corner and a close
// box, and a small pointer keyboard below it typing into an input field.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static class PointerUI
    {
        /// <summary>Metres per canvas unit: the panels are world-space canvases 3 m ahead.</summary>
        const float CanvasScale = 0.005f;

        /// <summary>
        /// Under FEMRoot, so it goes with the front end. FEMRoot is the pointer keyboard's root
        /// (UIWidgetKey finds its UIWidgetKeyBoard on transform.root).
        /// <para>Gaze (yaw, pitch) at the debug panel's parts: drag tab (-5.71, -5.71), close box
        /// (10.39, -12.22), resize corner (10.39, 0.95); the keys A, B, C, Space, Delete at yaw
        /// -7.59, -3.81, 0, 3.81, 7.59 and pitch 7.59.</para>
        /// </summary>
        public static void Create(GameObject femRoot)
        {
            Make("MergeEventSystem", femRoot.transform, typeof(EventSystem), typeof(MergeInputModule));

            GameObject panel = Canvas("DebugPanel", femRoot.transform, new Vector3(0f, 1.5f, 3f), new Vector2(240f, 160f));
            panel.AddComponent<UIWidgetDebug>();
            Element("Background", panel.transform, new Vector3(0f, 0f, 4f), new Vector2(240f, 160f), typeof(Image));
            Make("DebugTxt", panel.transform, typeof(Text));
            Element("DragTab", panel.transform, new Vector3(-60f, 0f, 0f), new Vector2(40f, 40f), typeof(UIDraggable), typeof(TestInputClass));
            Element("ResizeCorner", panel.transform, new Vector3(110f, -70f, 0f), new Vector2(20f, 20f), typeof(UIComponentResizer), typeof(TestInputClass));
            Element("Close", panel.transform, new Vector3(110f, 70f, 0f), new Vector2(20f, 20f), typeof(Image), typeof(UIComponentClose));

            Material frameMaterial = new Material((Shader)null) { name = "PanelHighlight" };
            Make("Frame", panel.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = frameMaterial;
            Highlight highlight = panel.AddComponent<Highlight>();
            Set(highlight, "HighlightedObject", panel);
            Set(highlight, "HighlightMaterial", frameMaterial);

            femRoot.AddComponent<UIWidgetKeyBoard>();
            GameObject keyboard = Canvas("PointerKeyboard", femRoot.transform, new Vector3(0f, 0.8f, 3f), new Vector2(240f, 80f));
            Make("InputField", keyboard.transform, new Vector3(0f, 30f, 0f), typeof(InputField));
            string[] keys = { "A", "B", "C", "Space", "Delete" };
            for (int i = 0; i < keys.Length; ++i)
            {
                Element("Key-" + keys[i], keyboard.transform, new Vector3(-80f + 40f * i, 0f, 0f), new Vector2(36f, 36f), typeof(UIWidgetKey), typeof(TestInputClass));
            }
        }

        /// <summary>A world-space canvas facing away from the viewer, its size in canvas units.</summary>
        static GameObject Canvas(string name, Transform parent, Vector3 position, Vector2 size)
        {
            GameObject go = Make(name, parent, position, typeof(Canvas));
            go.transform.localScale = Vector3.one * CanvasScale;
            ((RectTransform)go.transform).sizeDelta = size;
            return go;
        }

        /// <summary>A UI element with the given handlers; its box collider is what the pointer's ray hits.</summary>
        static GameObject Element(string name, Transform canvas, Vector3 localPosition, Vector2 size, params System.Type[] components)
        {
            GameObject go = Make(name, canvas, localPosition, components);
            go.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 1f);
            ((RectTransform)go.transform).sizeDelta = size;
            return go;
        }
    }
}
