/*
 * Places a UI warning icon on the right screen edge, at a height matching a tracked object beyond
 * the camera's right edge, and scales it up as that object nears the edge. WarningManager assigns
 * m_ParentObject, and OnEnable restarts the icon at zero size. While the object is within
 * m_ActivationDistance of the edge during play and the horse is alive, the scale follows the
 * distance. Otherwise the icon shrinks over time, and an Oscillator adds a pulse weighted by the
 * current scale.
 */
using UnityEngine;
public class WarningIcon : MonoBehaviour 
{
    public float m_ScaleSpeed = 1f;
    public float m_ActivationDistance = 100f;
    public Transform m_ParentObject;
    public Oscillator m_SizeOscillator;
    private Transform m_Transform;
    public Transform CachedTransform
    {
        get
        {
            return m_Transform;
        }
    }
    private Bounds m_Bounds;

    private Vector3 m_DefaultScale; 
    private float m_Scale;//used for oscillator
    // Use this for initialization
    void Awake () 
    {
        m_Transform = transform;
        m_Bounds = renderer.bounds;
        m_DefaultScale = m_Transform.localScale;
    }
    void OnEnable()
    {
        m_Scale = 0f;
        m_SizeOscillator.Reset();
        m_Transform.localScale = Vector3.zero;
    }
    
    // Update is called once per frame
    void Update () 
    {
        float scale = 0f;
        Vector3 cameraPosition = GameController.SharedController.GameCamera.CachedTransform.position;
        Vector3 parentPosition = m_ParentObject.position;
        float cameraWidth = GameController.SharedController.CameraWidth;
        float parentY = parentPosition.y;
        float cameraBottomY = cameraPosition.y - (GameController.SharedController.CameraHeight * 0.5f);
        // The parent's height as a fraction of the game camera view, 0 at the bottom and 1 at the
        // top. A parent level with the camera center gives 0.5.
        float fractionalY = (parentY - cameraBottomY) / GameController.SharedController.CameraHeight;
        float UICameraWidthHalf = GameController.SharedController.UICameraWidth * 0.5f;
        float UICameraHeightHalf = GameController.SharedController.UICameraHeight * 0.5f;
        Vector3 adjustment = Vector3.zero;
        adjustment.x += UICameraWidthHalf;//should put us at the right edge
        // From the UI center, the icon moves to the right edge, then back by half its width so it
        // stays fully visible. Y maps the clamped fraction onto the UI camera's full height.
        adjustment.x -= m_Bounds.size.x * 0.5f;
        adjustment.y -= UICameraHeightHalf;
        adjustment.y += UICameraHeightHalf * 2f * Mathf.Clamp01(fractionalY);
        m_Transform.localPosition = adjustment;
        float effectiveDistance = parentPosition.x - (cameraPosition.x + (cameraWidth * 0.5f));
        // This is 1 at the right edge and 0 at m_ActivationDistance or farther. For example, a
        // distance of 25 with an activation distance of 100 gives 0.75.
        float distanceFraction = 1f - Mathf.Clamp01(effectiveDistance / m_ActivationDistance);
        if(parentPosition.x > cameraPosition.x + (cameraWidth * 0.5f) && distanceFraction < 1f &&
                    GameController.CurrentGameState == GameController.GameState.Playing &&
                        GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
        {
            m_Scale = scale = Mathf.Clamp01(distanceFraction * m_ScaleSpeed);
            scale = MathHelpers.EaseValueInOut(m_Scale, 1f);
        }
        else
        {
            // Shrinks at twice m_ScaleSpeed per second, so with speed 1 a full-size icon
            // disappears in half a second.
            m_Scale = Mathf.Max(0, m_Scale - (Time.deltaTime * 2f * m_ScaleSpeed));
            scale = MathHelpers.EaseValueInOut(m_Scale, 1f);
        }
        m_SizeOscillator.Update(Time.deltaTime);
        m_Transform.localScale = (m_DefaultScale * scale) + (Vector3.one * m_SizeOscillator.Offset * m_Scale);
	}
}
