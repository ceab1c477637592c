using UnityEngine;

public class SpecialEffectCamera : MonoBehaviour
{
  public Shader m_Shader;

  void Start()
  {

  }

  /// <summary>
  /// Renders this camera every frame m_Shader is set; a null tag replaces all shaders.
  /// </summary>
  void Update()
  {
    // if we have a valid target shader
    if(m_Shader)
    {
      // Replacement shader overrides the actual Scene shaders, it means the shader on a given object is replaced with a fixed/default shader definition.
      GetComponent<Camera>().RenderWithShader(m_Shader, null);
    }
  }
}
