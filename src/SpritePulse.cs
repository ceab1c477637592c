/*
 * Pulses a tk2dSprite's alpha around the value it had in Awake, as m_FlashAmount × sin(time ×
 * m_FlashSpeed).
 */
using UnityEngine;

public class SpritePulse : MonoBehaviour 
{
	public float m_FlashAmount;
	public float m_FlashSpeed;
	public bool m_Abs;
	public float m_FadeOutSpeed = 1.0f;
	public string m_FadeOutEvent;
	
	private tk2dSprite m_Sprite;
	private float m_DefaultAlpha;
	private float m_Timer;
	private bool m_FadingOut;
	
	private void Awake ()
	{
		m_Sprite = GetComponent<tk2dSprite>();
		m_DefaultAlpha = m_Sprite.color.a;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		Color newColour = m_Sprite.color;
		if (m_FadingOut)
		{
			newColour.a = newColour.a - m_FadeOutSpeed * Time.deltaTime;
		}
		else
		{
			float alphaAddition = m_FlashAmount * Mathf.Sin (m_Timer * m_FlashSpeed);
			if (m_Abs)
			{
				// With m_Abs the pulse only dims: e.g. an amount of 0.3 keeps alpha between
				// default − 0.3 and default.
				alphaAddition = -Mathf.Abs (alphaAddition);
			}
			newColour.a = m_DefaultAlpha + alphaAddition;
		}
		// Writes the colour back only when it differs.
		if (newColour != m_Sprite.color)
		{
			m_Sprite.color = newColour;
		}
		
		m_Timer += Time.deltaTime;
	}
}
