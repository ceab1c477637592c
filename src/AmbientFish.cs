/*
 * Bobs a parallax-scrolled fish up and down on a sine wave around the height it had in Awake, and
 * swings an optional child named "Tail" on a second sine wave. The base class positions the fish
 * first. The vertical position is then replaced and written back to m_PreviousPosition for the
 * next frame.
 */
using UnityEngine;

public class AmbientFish : ParallaxObject 
{
    public float m_OscillationSpeed;
    public float m_OscillationHeight;

    public float m_TailOscillationSpeed = 1.0f;
    public float m_TailOscillationAngle = 45.0f;

    private float m_Timer;
    private float m_InitialYCoord;
    private Transform m_TailSprite;

	// Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        m_TailSprite = transform.FindChild("Tail");

        m_InitialYCoord = transform.position.y;
        // A random start phase of 0 to 60 seconds keeps fish placed side by side from bobbing in
        // step.
        m_Timer = Random.Range(0.0f,60.0f);
    }

    public override void UpdateParallax(Vector3 cameraPosition,float cameraWidth)
    {
        base.UpdateParallax(cameraPosition,cameraWidth);
        m_Timer += Time.deltaTime;
        float offsetY = Mathf.Sin(m_Timer * m_OscillationSpeed) * m_OscillationHeight;

        Vector3 newPos = m_PreviousPosition;
        newPos.y = m_InitialYCoord + offsetY;

        if(m_ForceOffscreen)
        {
            // While forced off screen, the fish keeps bobbing but 100 units lower.
            newPos.y -= 100.0f; 
        }
        m_Transform.position = newPos;

        m_PreviousPosition = newPos;

        if(m_TailSprite)
        {
            Vector3 euler = Vector3.zero;

            euler.z = Mathf.Sin(m_Timer * m_TailOscillationSpeed) * m_TailOscillationAngle;
            m_TailSprite.localEulerAngles = euler;
        }
    }
}
