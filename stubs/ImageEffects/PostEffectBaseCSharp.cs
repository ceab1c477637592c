// Stand-in for the image-effect base class: a plain stand-in, with no post effects drawn; it
// checks only that a shader was given before making the effect's material.
using UnityEngine;

public class PostEffectBaseCSharp : MonoBehaviour
{
	protected bool isSupported = true;

	protected bool CheckSupport(bool needDepth)
	{
		isSupported = true;
		return isSupported;
	}

	protected Material CheckShaderAndCreateMaterial(Shader shader, Material material)
	{
		if (shader == null)
		{
			isSupported = false;
			return null;
		}
		return material != null && material.shader == shader ? material : new Material(shader);
	}

	protected void ReportAutoDisable()
	{
		Debug.LogWarning("The image effect " + ToString() + " is not supported and is disabled.");
		enabled = false;
	}
}
