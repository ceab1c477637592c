/*
 * Drives an Oscillator from the player horse's control state each frame and applies its offset as
 * a local Z tilt. The oscillator is active only while the horse is accelerating or double jumping,
 * and it runs at 1.5 times its starting speed while double jumping.
 */
using UnityEngine;
public class JumpOscillator : MonoBehaviour 
{
    public Oscillator m_Oscillator;
    Transform m_Transform;
    float m_DefaultSpeed;
	// Use this for initialization
	void Awake () 
    {
        m_Transform = transform;
        // Captured once so that the 1.5x boost below is always measured from the starting speed
        // rather than compounding.
        m_DefaultSpeed = m_Oscillator.m_Speed;
	}
	
	// Update is called once per frame
	void Update () 
    {
        Horse playerHorse = GameController.SharedController.PlayerHorse;
        if((playerHorse) && 
            (playerHorse.CurrentControlState == Horse.ControlState.Accelerating ||
                playerHorse.CurrentControlState == Horse.ControlState.DoubleJumping))
        {
            if(playerHorse.CurrentControlState == Horse.ControlState.DoubleJumping)
                m_Oscillator.m_Speed = m_DefaultSpeed * 1.5f;
            else
                m_Oscillator.m_Speed = m_DefaultSpeed;
            m_Oscillator.Active = true;
        }
        else
        {
            m_Oscillator.Active = false;
        }
        m_Oscillator.Update(Time.deltaTime);
        m_Transform.localEulerAngles = new Vector3(0f, 0f, m_Oscillator.Offset);
	}
}
