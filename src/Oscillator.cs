/*
 * Produces a sine-shaped offset that the caller advances through Update(timeStep). The phase timer
 * grows by timeStep times speed. The offset can be made absolute or inverted, and it fades
 * linearly to zero over a positive duration, after which the oscillator switches itself off. While
 * inactive, the offset decays by 10 percent per call. Randomise is a hook that runs on the first
 * Update after Reset.
 */
using UnityEngine;

[System.Serializable]
public class Oscillator
{
	public float	m_Speed = 1.0f;
	public float	m_Scale = 1.0f;
	/// <summary>
	/// Zero or negative means no fade, so the oscillation runs until Active is cleared.
	/// </summary>
	public float	m_Duration = -1.0f;	
	public bool		m_Active = false;
	public float	m_Direction = 0.0f;
	
	public bool		m_AbsOffset = false;	
	public bool		m_InverseOffset = false;

	private float	m_DurationTimer = 0.0f;
	private float	m_OscillationTimer = 0.0f;	
	private float	m_Offset = 0.0f;
	private float	m_NormalisedOffset = 0.0f;
	/// <summary>
	/// Starts false, so Randomise is triggered only after Reset sets it.
	/// </summary>
	private bool	m_FirstFrame; //forces randomisation of values on first frame
	
	
	public float Offset
	{	
		get { return m_Offset;	}
	}
	
	public float Speed
	{		
		set	{ m_Speed = value; }
	}
	
	public float Scale
	{
		set	{ m_Scale = value; }
		get	{ return m_Scale; }
	}
	
	public float Duration
	{
		set	{ m_Duration = value; }
	}
	
	public float NormalisedOffset
	{
		get { return m_NormalisedOffset; }
	}
	
	public bool Active
	{
		get { return m_Active; }
		set { m_Active = value; }
	}
	
	
	public Oscillator()
	{
		
	}
	public Oscillator(float speed, float scale, float duration, bool setActive, bool randomize)
	{
		m_Speed = speed;
		m_Scale = scale;
		m_Duration = duration;
		m_Active = setActive;
		
		if (randomize)
		{
			// Jumps ahead by a random 0 to 60 seconds so instances start out of phase; if
			// setActive is false, this only decays the zero offset.
			Update(Random.Range(0f, 60f));
		}
	}
		

	//
	public virtual void Randomise()
	{
		//do nothing in base class;
	}
	
	public void Reset()
	{
		m_DurationTimer = 0.0f;
		m_OscillationTimer = 0.0f;
		m_Offset = 0;
		m_Direction = 0;
		m_FirstFrame = true;
	}
	
	
	public void Update(float timeStep)
	{
		float prevOffset = m_Offset;
		
		
		if (m_FirstFrame)
		{
			Randomise();
			m_FirstFrame = false;
		}
		if (!m_Active)
		{
			m_DurationTimer = 0.0f;
			m_OscillationTimer = 0.0f;
			// Decays per call rather than per second, so the speed of settling depends on how
			// often Update runs.
			m_Offset *= 0.90f;			
		}
		else 
		{
			// cos(t + π/2) equals -sin(t), so the offset starts at 0 and swings negative first,
			// for example -1 at t = π/2.
			m_NormalisedOffset = Mathf.Cos(m_OscillationTimer + (0.5f * Mathf.PI));
			m_Offset = m_Scale * m_NormalisedOffset;

			if (m_AbsOffset)
			{
				m_Offset = Mathf.Abs(m_Offset);
			}
			
			if (m_InverseOffset)
			{
				m_Offset *= -1.0f;
			}
			 
			if (m_Duration > 0.0f)
			{
				// With a duration of 2 and a timer of 1, normTime is 0.5 and the offset is halved;
				// at a timer of 2 it reaches 0 and the oscillator stops.
				float normTime =  Mathf.Clamp01(m_DurationTimer / m_Duration);
				m_Offset *= (1 - normTime);
				
				if (normTime >= 1)
				{
					m_Active = false;					
					m_DurationTimer = 0.0f;
					m_OscillationTimer = 0.0f;
				}
			}
			
			// The timers advance after the offset is computed, so each call shows the phase from
			// before its own step.
			m_OscillationTimer += (timeStep*m_Speed);					
			m_DurationTimer += timeStep;							
		}
		
		// Holds the change since the previous call, with sign; Reset sets it to 0.
		m_Direction = (m_Offset - prevOffset);
	}
}
