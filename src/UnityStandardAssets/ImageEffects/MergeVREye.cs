/*
 * Camera image effect that renders the scene through mergeVREyeShader. distortionCoefficient can
 * be changed at run time through SendMessage calls to updateCoefficient. When the shader or
 * platform is unsupported, the frame is copied unchanged.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof (Camera))]
    [AddComponentMenu("MergeVR/MergeVREye")]
    class MergeVREye : PostEffectsBase
    {
    	public Shader mergeVREyeShader;
		private Material mergeVREyeMaterial;

		public float distortionCoefficient = 0.077825f;
		public float cubicDistortionValue = 0.13f;

	public void updateCoefficient(float amount)
    {

    	distortionCoefficient = amount;

    }
		
		
		public override bool CheckResources ()
		{
			CheckSupport (false);
			mergeVREyeMaterial = CheckShaderAndCreateMaterial (mergeVREyeShader, mergeVREyeMaterial);
			if (!isSupported)
				ReportAutoDisable ();
			return isSupported;
		}
		
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			if (CheckResources() == false)
			{
				Graphics.Blit (source, destination);
				return;
			}

			// The shader receives twice the stored coefficient, so the default 0.077825 goes in as
			// 0.15565.
			mergeVREyeMaterial.SetFloat("distortionCoefficient",distortionCoefficient*2);
			mergeVREyeMaterial.SetFloat("cubicDistortionValue",cubicDistortionValue);

			
			Graphics.Blit (source, destination, mergeVREyeMaterial);
		}
	
	}
}
