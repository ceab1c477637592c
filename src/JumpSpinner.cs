/*
 * Spins the object clockwise about Z at 3000 degrees per second while the player horse is
 * accelerating or double jumping. In any other state it keeps turning only until it reaches the
 * next whole turn, then holds there.
 */
using UnityEngine;
public class JumpSpinner : MonoBehaviour 
{
    float m_CurrentRotation;
    float m_RotationSpeed = 3000f;
    Transform m_Transform;
    // Use this for initialization
    void Awake()
    {
        m_Transform = transform;
    }
	// Update is called once per frame
	void Update () 
    {
        Horse playerHorse = GameController.SharedController.PlayerHorse;
        if((playerHorse) &&
            (playerHorse.CurrentControlState == Horse.ControlState.Accelerating ||
                playerHorse.CurrentControlState == Horse.ControlState.DoubleJumping))
        {
            m_CurrentRotation += m_RotationSpeed * Time.deltaTime;
            m_Transform.localEulerAngles = new Vector3(0f, 0f, -m_CurrentRotation);
        }
        else
        {
            // This is the next multiple of 360 at or above the current angle. For example, 370
            // degrees gives ceil(1.03) = 2, so 720, and the spin finishes that turn before
            // stopping.
            int maxRotation = (int)Mathf.Ceil(m_CurrentRotation / 360f) * 360;
            m_CurrentRotation = Mathf.Min(m_CurrentRotation + (m_RotationSpeed * Time.deltaTime), maxRotation);
            m_Transform.localEulerAngles = new Vector3(0f, 0f, -m_CurrentRotation);
        }
	}
}
