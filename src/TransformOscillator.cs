/*
 * Drives one channel of a transform from an Oscillator each frame, adding its offset to the local
 * scale, position or z rotation captured in Awake. Awake can pre-advance the oscillator by a start
 * offset, and Update steps it by deltaTime before writing.
 */
using UnityEngine;

public class TransformOscillator : MonoBehaviour {
	
	public enum OscillationType
	{
		Size,
		PositionX,
		PositionY,
		Rotation,
	}
	
	
	
	public Oscillator m_Oscillator;

	public OscillationType	m_OscillationType = OscillationType.Size;
	public float			m_StartOffset = 0.0f;
		

	private Transform	m_Transform;
	private Vector3		m_DefaultScale;
	private Vector3		m_DefaultPosition;
	private float		m_DefaultRotation;
	
	
	// Use this for initialization
	void Awake () 
	{
		m_Transform = transform;		
		m_DefaultScale		= m_Transform.localScale;
		m_DefaultPosition	= m_Transform.localPosition;
		m_DefaultRotation	= m_Transform.localEulerAngles.z;
		
		//force a random start point on all oscillators
		if (m_StartOffset != 0.0f)
		{
			// Update multiplies its step by speed again, so the phase moves by speed² ×
			// startOffset: speed 2 with offset 1 gives 4 radians. This only happens while the
			// oscillator is active.
			m_Oscillator.Update(m_Oscillator.m_Speed *  m_StartOffset);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{	
		Vector3 temp = Vector3.zero;		
		m_Oscillator.Update(Time.deltaTime);
			
		switch(m_OscillationType)
		{
			case OscillationType.Size:
				// Adds the same offset to all three axes, so a scale of (1,2,1) with an offset of
				// 0.5 becomes (1.5,2.5,1.5).
				m_Transform.localScale = m_DefaultScale + (Vector3.one * m_Oscillator.Offset);
				break;
			case OscillationType.PositionX:
				temp = m_Transform.localPosition;
				temp.x = m_DefaultPosition.x + m_Oscillator.Offset;				
				m_Transform.localPosition = temp;
				break;
			case OscillationType.PositionY:
				temp = m_Transform.localPosition;
				temp.y = m_DefaultPosition.y + m_Oscillator.Offset;				
				m_Transform.localPosition = temp;
				break;
			case OscillationType.Rotation:
				// Writes x and y Euler angles as 0, so any other local rotation on those axes is
				// replaced.
				m_Transform.localEulerAngles = (new Vector3(0, 0, m_DefaultRotation + m_Oscillator.Offset));
				break;
		}
	}	
}
