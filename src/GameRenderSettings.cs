/*
 * Pushes this scene's fog, ambient light, skybox, halo, flare and light probe choices into Unity's
 * global RenderSettings and LightmapSettings whenever the component is enabled, so they hold until
 * something writes those globals again.
 */
using UnityEngine;

public class GameRenderSettings : MonoBehaviour 
{
    #region Fields

    [SerializeField]
    private Color FogColour = new Color(0.5f, 0.5f, 0.5f, 1f);

    [SerializeField]
    private FogMode FogModeType = FogMode.ExponentialSquared;

    [SerializeField]
    private float FogDensity = 0.01f;

    [SerializeField]
    private float LinearFogStart = 0.0f;

    [SerializeField]
    private float LinearFogEnd = 300f;

    [SerializeField]
    private Color AmbientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

    [SerializeField]
    private Material SkyboxMaterial;

    [SerializeField]
    private float HaloStrength = 0.5f;

    [SerializeField]
    private float FlareStrength = 1.0f;

    [SerializeField]
    private float FlareFadeSpeed = 3.0f;

    [SerializeField]
    private LightProbes PerSceneLightProbes;

    [SerializeField]
    private bool Fog;

    #endregion Fields
    #region OnEnable

    private void OnEnable()
    {
        RenderSettings.fog = this.Fog;
        RenderSettings.fogColor = this.FogColour;
        RenderSettings.fogMode = this.FogModeType;
        RenderSettings.fogDensity = this.FogDensity;
        // Start and end distances only take effect in Linear fog mode; the density is used by the
        // exponential modes.
        RenderSettings.fogStartDistance = LinearFogStart;
        RenderSettings.fogEndDistance = LinearFogEnd;
        RenderSettings.ambientLight = this.AmbientLight;

        RenderSettings.skybox = this.SkyboxMaterial;
        RenderSettings.haloStrength = HaloStrength;
        RenderSettings.flareStrength = FlareStrength;
        RenderSettings.flareFadeSpeed = FlareFadeSpeed;

        // Without assigned probes the current light probes are kept instead of being cleared.
        if (PerSceneLightProbes != null)
        {
            LightmapSettings.lightProbes = this.PerSceneLightProbes;
        }
    }

    #endregion OnEnable
}
