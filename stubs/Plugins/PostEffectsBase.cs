// Stand-in for the engine's standard image-effect base class (not the real one): it keeps the
// support flag and makes the effect's material from its shader. Nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources() { return isSupported; }

        protected bool CheckSupport(bool needDepth) { isSupported = true; return isSupported; }

        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null) { enabled = false; return null; }
            if (m2Create != null && m2Create.shader == s) return m2Create;
            return new Material(s);
        }

        protected void ReportAutoDisable() { Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform."); }
    }
}
