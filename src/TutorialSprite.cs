/*
 * Plays entrance animations on a tutorial sprite, each turned on by a flag: growing from zero to
 * its scene scale, a single hop out and back, and a fade in from transparent. Awake records the
 * start scale and position and hides the sprite. Update then advances each effect by frame time
 * until its fraction reaches 1.
 */
using UnityEngine;

public class TutorialSprite : MonoBehaviour
{
	public bool m_GrowOnAwake;
	public bool m_JumpOnAwake;
	public float m_GrowRate = 1f;
	public bool m_FadeIn;
	public float m_FadeRate;
	public float m_JumpHeight;
	public float m_JumpRate;
	public float m_JumpDelay;
	public bool m_JumpHorizontal;
	public bool m_BounceTime;
	
	// Privates
	private tk2dSprite m_Sprite;
	private Vector3 m_DefaultSize;
	private Vector3 m_DefaultPosition;
	private Transform m_Transform;
	private float m_GrowScalar;
	private float m_JumpScalar;
	private float m_FadeScalar;
	
	
	
	
	void Awake()
	{
		m_Transform = transform;
		m_DefaultPosition = m_Transform.localPosition;
		
		if (m_GrowOnAwake)
		{
			m_DefaultSize = m_Transform.localScale;
			m_Transform.localScale = Vector3.zero;
		}
		
		if (m_FadeIn)
		{
			m_Sprite = GetComponent<tk2dSprite>();
			
			m_Sprite.color = new Color(1f, 1f, 1f, 0f);
		}
	}
	
	void Update()
	{
		if (m_GrowOnAwake)
		{
			m_GrowScalar = Mathf.Min(m_GrowScalar + m_GrowRate * Time.deltaTime, 1f);
			// BounceTime can shape the growth instead of a straight ramp.
			m_Transform.localScale = m_DefaultSize * (m_BounceTime ? MathHelpers.BounceTime(m_GrowScalar) : m_GrowScalar);
		}
		
		if (m_JumpOnAwake)
		{
			if (m_JumpDelay > 0f)
			{
				m_JumpDelay -= Time.deltaTime;
			}
			else
			{
				m_JumpScalar = Mathf.Min(m_JumpScalar + m_JumpRate * Time.deltaTime, 1f);
				
				if (m_JumpHorizontal)
				{
					// The sine of pi times the fraction peaks at the full jump height at 0.5 and
					// returns to 0 at 1, so the sprite lands where it started.
					m_Transform.localPosition = m_DefaultPosition + new Vector3(Mathf.Sin(Mathf.PI * m_JumpScalar) * m_JumpHeight, 0f, 0f);
				}
				else
				{
					m_Transform.localPosition = m_DefaultPosition + new Vector3(0f, Mathf.Sin(Mathf.PI * m_JumpScalar) * m_JumpHeight, 0f);
				}
			}
		}
		
		if (m_FadeIn)
		{
			m_FadeScalar = Mathf.Min(m_FadeScalar + m_FadeRate * Time.deltaTime, 1f);
			
			Color tempCol = Color.white;
			tempCol.a = m_FadeScalar;
			m_Sprite.color = tempCol;
		}
	}
}
