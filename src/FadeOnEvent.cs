/*
 * Fades the sprite on this object to transparent when a scripted camera sequence raises the
 * configured event name. A reset event stops the fade and restores the sprite to opaque white.
 */
using UnityEngine;
using System.Collections;

public class FadeOnEvent : MonoBehaviour
{
	public float m_FadeRate = 1f;
	public string m_EventName;
	
	// Privates
	private tk2dSprite m_Sprite;
	private float m_DefaultAlpha;
	
	
	
	
	void Awake()
	{
		m_Sprite = GetComponent<tk2dSprite>();
		m_DefaultAlpha = m_Sprite.color.a;
		
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent += OnScriptedEvent;
	}
	
	void OnDestroy()
	{
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent -= OnScriptedEvent;
	}
	
	void OnScriptedEvent(string eventName)
	{
		if (eventName == m_EventName)
		{
			StartCoroutine("FadeOut");
		}
		else if (eventName == "reset")
		{
			StopAllCoroutines();
			m_Sprite.color = Color.white;
		}
	}
	
	IEnumerator FadeOut()
	{
		// Alpha drops by m_FadeRate per second, so at rate 1 an opaque sprite clears in about one
		// second; the last step may take alpha below zero.
		while (m_Sprite.color.a > 0f)
		{
			Color tempCol = m_Sprite.color;
			tempCol.a -= Time.deltaTime * m_FadeRate;
			
			m_Sprite.color = tempCol;
			
			yield return null;
		}
	}
}
