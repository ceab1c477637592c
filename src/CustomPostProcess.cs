/*
 * Camera image effect that runs one shader pass at a reduced resolution, using float parameters
 * set in the inspector. Each frame, OnRenderImage first calls CheckResources, which builds the
 * material that OnDisable later destroys. It then pushes every name/value pair into that material.
 * Finally it renders the source through pass 0 into a temporary downsampled texture, copies that
 * to the destination and releases it.
 */
#region Header
using System;

using UnityEngine;
#endregion

//----------------------------------------------------------------------------
/// <summary>
/// 2D post processing shader
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CustomPostProcess : PostEffectBaseCSharp {
	#region Types
	[Serializable]
	public struct ShaderParameter {
		public string parameter;
		public float value;
	}
	
	#endregion

	#region Exposed memebers

	/// <summary>
	/// Right-shift count applied to both source dimensions: 0 keeps full size and 1 halves it, so a
	/// 1920x1080 source with 2 becomes 480x270.
	/// </summary>
	public int m_DownSample = 0;
	public Shader m_Shader;
	public ShaderParameter[] m_Parameters;
	
	#endregion
	
	#region Hidden memebers
	private Material m_Material;
	#endregion
	
	#region Asset Access	
	//----------------------------------------------------------------------------
	bool CheckResources() {
		CheckSupport(false);
		
		m_Material = CheckShaderAndCreateMaterial( m_Shader, m_Material);

		if(!isSupported ) {
			ReportAutoDisable();
		}
		return isSupported;
	}

	//----------------------------------------------------------------------------
	void OnDisable() {
		if(m_Material) {
			DestroyImmediate( m_Material );
		}
	}
	#endregion
	
	#region Unity Callbacks	

	//----------------------------------------------------------------------------
	void OnRenderImage ( RenderTexture pSource, RenderTexture pDestination ) {
		if(!CheckResources()) {
			return;
		}
		
		if(m_Parameters != null) {
			for(int i = 0; i < m_Parameters.Length; i++) {
					m_Material.SetFloat(m_Parameters[i].parameter, m_Parameters[i].value);
			}
		}
		
		int lWidth = pSource.width >> m_DownSample;
		int lHeight = pSource.height >> m_DownSample;
		RenderTexture lBlurRT = RenderTexture.GetTemporary(lWidth, lHeight, 0, pSource.format);
		lBlurRT.filterMode=FilterMode.Bilinear;
		Graphics.Blit(pSource, lBlurRT, m_Material, 0);
		Graphics.Blit(lBlurRT, pDestination);
		RenderTexture.ReleaseTemporary(lBlurRT);
	}
		
	#endregion
}
