// Stand-in for the Unity engine (not the engine): renderers, materials, textures, cameras, lights,
// particle systems, animators, text meshes and render settings are plain holders that keep what is
// set on them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, where Unity gives null for a shader it cannot find, so
        /// code that checks Find for null never sees a missing shader.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public bool isSupported { get { return true; } }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    public class Texture2D : Texture
    {
        Color[] m_pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
        public void Apply() { }
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }
    public class Cubemap : Texture { }
    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Material(Material source) { shader = source.shader; m_values = new Dictionary<string, object>(source.m_values); name = source.name; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { m_values[name] = value; }
        public Color GetColor(string name) { object v; return m_values.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        public float GetFloat(string name) { object v; return m_values.TryGetValue(name, out v) ? (float)v : 0f; }
        /// <summary>
        /// Always true here; Unity answers whether the material's shader declares the property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public void SetTextureOffset(string name, Vector2 offset) { m_values[name + "_Offset"] = offset; }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[] { new Material((Shader)null) };
        [NonSerialized] bool m_instanced;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Bounds are a box at the transform's position, sized by its lossyScale, not the world
        /// bounds of the rendered mesh as in Unity.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        /// <summary>As in Unity, reading material or materials gives this renderer its own copies.</summary>
        public Material material { get { return materials[0]; } set { materials = new[] { value }; } }
        public Material[] materials
        {
            get
            {
                if (!m_instanced) { m_materials = m_materials.Select(m => m == null ? null : new Material(m)).ToArray(); m_instanced = true; }
                return m_materials;
            }
            set { m_materials = value; m_instanced = true; }
        }
        public Material sharedMaterial { get { return m_materials[0]; } set { m_materials = new[] { value }; m_instanced = false; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public RenderTexture targetTexture { get; set; }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera tagged MainCamera, as in Unity.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / Screen.width * 2f - 1f) * h * aspect;
            float y = (position.y / Screen.height * 2f - 1f) * h;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f).normalized);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }
        /// <summary>
        /// Renders nothing and always reports success; Unity returns false when the cubemap render
        /// fails.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) { return true; }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool m_playing;
        public bool isPlaying { get { return m_playing; } }
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float duration { get; set; } = 5f;
        public void Play() { Play(true); }
        /// <summary>
        /// withChildren is ignored and only this system's playing flag changes, while Unity also
        /// plays the child systems when it is true.
        /// </summary>
        public void Play(bool withChildren) { m_playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { m_playing = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) { m_parameters[name] = value; }
        public void SetFloat(string name, float value) { m_parameters[name] = value; }
        public float GetFloat(string name) { object v; return m_parameters.TryGetValue(name, out v) ? (float)v : 0f; }
        public void Play(string stateName) { m_parameters["state"] = stateName; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static float haloStrength { get; set; }
        public static float flareStrength { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static Material skybox { get; set; }
    }

    public class LightmapData { }
    public class LightProbes : Object { }
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightProbes lightProbes { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both overloads leave dest unchanged, unlike Unity, which renders source into dest,
        /// through mat when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope { get; set; }
        public static bool supportsLocationService { get; set; }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>Project layers are named as they are first asked for, from layer 18 up.</summary>
        public static int NameToLayer(string name)
        {
            // Unknown names are added here instead of giving -1 as Unity does, so NameToLayer and
            // GetMask never fail on a layer the project has not defined.
            int i = s_names.IndexOf(name);
            if (i >= 0) return i;
            while (s_names.Count < 18) s_names.Add("");
            s_names.Add(name);
            return s_names.Count - 1;
        }
        public static int GetMask(params string[] names) { return names.Aggregate(0, (m, n) => m | (1 << NameToLayer(n))); }
    }
}
