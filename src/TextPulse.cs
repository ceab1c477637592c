/*
 * Pulses a tk2dTextMesh's alpha along a sine wave around its Awake value. On the scripted camera
 * event named by m_FadeOutEvent it switches to a steady fade, and a "reset" event turns it back
 * into pulsing.
 */
using UnityEngine;

public class TextPulse : MonoBehaviour 
{
	public float m_FlashAmount;
	public float m_FlashSpeed;
	public bool m_Abs;
	public float m_FadeOutSpeed = 1.0f;
	public string m_FadeOutEvent;
	
	private tk2dTextMesh m_TextMesh;
	private float m_DefaultAlpha;
	private float m_Timer;
	private bool m_FadingOut;
	
	private void Awake ()
	{
		m_TextMesh = GetComponent<tk2dTextMesh>();
		m_DefaultAlpha = m_TextMesh.color.a;
		
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent += new ScriptedCameraSequence.ScriptedCameraSequenceEvent(OnScriptedEvent);
	}

	private void OnDestroy ()
	{
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent -= new ScriptedCameraSequence.ScriptedCameraSequenceEvent(OnScriptedEvent);
	}
	
	// Update is called once per frame
	private void Update () 
	{
		Color newColour = m_TextMesh.color;
		if (m_FadingOut)
		{
			// Subtracts m_FadeOutSpeed per second; at 1.0 a fully opaque text reaches zero alpha
			// after one second.
			newColour.a = newColour.a - m_FadeOutSpeed * Time.deltaTime;
		}
		else
		{
			float alphaAddition = m_FlashAmount * Mathf.Sin (m_Timer * m_FlashSpeed);
			if (m_Abs)
			{
				alphaAddition = -Mathf.Abs (alphaAddition);
			}
			newColour.a = m_DefaultAlpha + alphaAddition;
		}
		if (newColour != m_TextMesh.color)
		{
			m_TextMesh.color = newColour;
		}
		
		m_Timer += Time.deltaTime;
	}

	private void OnScriptedEvent (string eventName)
	{
		if (eventName == m_FadeOutEvent)
		{
			m_FadingOut = true;
		}
		else if (eventName == "reset")
		{
			// Pulsing sets alpha from m_DefaultAlpha directly, so a reset restores the full pulse
			// at once.
			m_FadingOut = false;
		}
	}
}
