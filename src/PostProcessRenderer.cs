/*
 * Renders a source camera into an offscreen texture and shows that texture on this object's mesh,
 * scaled to cover the parent camera's view. A single material carries the texture and has its
 * shader swapped for each effect. Start creates the texture and material, fits the mesh and forces
 * the Off mode. SetRenderMode redirects the source camera and picks the shader, while
 * UpdateMaterial sends the active mode's parameters every frame. Setting m_ForceUpdateMode
 * reapplies m_RenderMode once through SetRenderMode; changing m_RenderMode alone only changes
 * which parameters are sent.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class PostProcessRenderer : MonoBehaviour
{
  public enum RenderMode
  {
    Off,
    Blur,
    RadialBlur,
    MotionBlur
  }

  private struct ShaderParam
  {
    public string paramName;
    public float paramValue;
  }

  public RenderMode m_RenderMode;
  public bool m_ForceUpdateMode;
  public Camera m_ParentCamera;
  public Camera m_SourceCamera;
  public Shader m_BlurShader;
  public Shader m_RadialBlurShader;
  public Shader m_MotionBlurShader;
  public float m_BlurX = 3.0f;
  public float m_BlurY = 3.0f;
  public float m_MotionBlurX = 3.0f;
  public float m_MotionBlurY = 3.0f;
  public int m_DownSample = 1;
  public int m_Depth = 24;

  public float m_RadialSampleDist = 1.0f;
  public float m_RadialSampleStrength = 1.0f;

  private ShaderParam[] m_ShaderParams = new ShaderParam[10];
  private int m_NumParams;

  private Material m_Material;
  private Renderer m_Renderer;
  private RenderTexture m_RenderTexture;
  private Transform m_Transform;

  void Start()
  {
    // Integer division by m_DownSample sets the resolution, e.g. a 1920x1080 screen with
    // m_DownSample 2 gives 960x540.
    m_RenderTexture = new RenderTexture(Screen.width / m_DownSample, Screen.height / m_DownSample, m_Depth, RenderTextureFormat.ARGB32);
    m_RenderTexture.generateMips = false;
    m_RenderTexture.Create();
    m_Material = new Material(m_BlurShader);
    m_Material.mainTexture = m_RenderTexture;
    m_Renderer = renderer;
    m_Renderer.material = m_Material;
    m_Transform = transform;
    // The world-space span between the parent camera's screen corners becomes the scale, so a
    // unit-sized mesh fills its view.
    Vector3 _LowerLeftCorner = m_ParentCamera.ScreenToWorldPoint(new Vector3(0, 0));
    Vector3 _UpperRightCorner = m_ParentCamera.ScreenToWorldPoint(new Vector3(m_ParentCamera.pixelWidth, m_ParentCamera.pixelHeight));
    m_Transform.localScale = _UpperRightCorner - _LowerLeftCorner;
    // Forced because m_RenderMode may already be Off, and an unforced call would then leave the
    // camera target and the renderer untouched.
    SetRenderMode(RenderMode.Off, true);
  }

  void Update()
  {
    if(m_ForceUpdateMode)
    {
      SetRenderMode(m_RenderMode, true);
      m_ForceUpdateMode = false;
    }
    UpdateMaterial();
  }

  void UpdateMaterial()
  {
    switch(m_RenderMode)
    {
      case RenderMode.Blur:
        // Inspector values are scaled down before reaching the shader, e.g. 3 becomes 0.003.
        m_Material.SetFloat("_BlurX", m_BlurX * 0.001f);
        m_Material.SetFloat("_BlurY", m_BlurY * 0.001f);
        break;

      case RenderMode.RadialBlur:
        m_Material.SetFloat("_SampleDist", m_RadialSampleDist);
        m_Material.SetFloat("_SampleStrength", m_RadialSampleStrength);
        break;

      case RenderMode.MotionBlur:
        m_Material.SetFloat("_BlurX", m_MotionBlurX * 0.001f);
        m_Material.SetFloat("_BlurY", m_MotionBlurY * 0.001f);
        break;
    }
  }

  public void SetRenderMode(RenderMode newMode, bool forceMode = false)
  {
    if(m_RenderMode != newMode || forceMode)
    {
      switch(newMode)
      {
        case RenderMode.Off:
          // A null target sends the source camera back to the screen, and the mesh showing the
          // texture is hidden.
          m_SourceCamera.targetTexture = null;
          m_Renderer.enabled = false;
          break;

        case RenderMode.Blur:
          m_SourceCamera.targetTexture = m_RenderTexture;
          m_Material.shader = m_BlurShader;
          m_Renderer.enabled = true;
          break;

        case RenderMode.RadialBlur:
          m_SourceCamera.targetTexture = m_RenderTexture;
          m_Material.shader = m_RadialBlurShader;
          m_Renderer.enabled = true;
          break;

          case RenderMode.MotionBlur:
          m_SourceCamera.targetTexture = m_RenderTexture;
          m_Material.shader = m_MotionBlurShader;
          m_Renderer.enabled = true;
          break;
      }
      // Stored before UpdateMaterial so that the new mode's parameters are the ones sent.
      m_RenderMode = newMode;
      UpdateMaterial();
    }
  }
}
