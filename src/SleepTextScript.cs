/*
 * Animates a sprite that rises and sways sideways in a repeating one-unit cycle. The sprite is
 * shown only after a "jump" camera-sequence event while wobbles are enabled, and hidden again on
 * "introskip" or "introend".
 */
using UnityEngine;

public class SleepTextScript : MonoBehaviour 
{
	public float m_SpeedScale = 1.0f;
	public float m_TimeOffset;
	public float m_MaxYHeight = 20.0f;
	public float m_BaseXDrift = 35.0f;
	public float m_XWaveFrequency = 10.0f;

	private Transform m_Transform;
	private float m_Timer;
	private bool m_Active;
	private tk2dSprite m_Sprite;
	private Renderer m_Renderer;

	// Use this for initialization
	private void Awake () 
	{
		m_Transform = transform;
		m_Sprite = GetComponent<tk2dSprite>();
		m_Renderer = renderer;
		m_Active = false;
		m_Renderer.enabled = false;
		// Seeds the cycle phase with the fractional part of the parent's x + y, so copies at
		// different positions start out of step; e.g. a parent at (3.25, 1.5) gives 4.75 and a
		// start of 0.75.
		float posSum = transform.parent.position.x + transform.parent.position.y;
		m_Timer = posSum - Mathf.Floor (posSum);
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent += new ScriptedCameraSequence.ScriptedCameraSequenceEvent(OnCameraSequenceEvent);
	}

	private void OnDestroy ()
	{
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent -= new ScriptedCameraSequence.ScriptedCameraSequenceEvent(OnCameraSequenceEvent);
	}

	// Update is called once per frame
	private void Update () 
	{
		m_Timer += Time.deltaTime * m_SpeedScale;
		float jumpTime = m_Timer + m_TimeOffset;
		if (jumpTime > 1.0f)
		{
			// Wraps the cycle by one; the timer keeps advancing while the sprite is hidden, so its
			// phase is kept.
			m_Timer--;
		}
		Vector3 modeledPos = Vector3.zero;
		modeledPos.x = jumpTime * m_BaseXDrift  * Mathf.Sin (jumpTime * m_XWaveFrequency);
		modeledPos.y = m_MaxYHeight * jumpTime;	
		float alpha = jumpTime;
		if (jumpTime > 0.95f)
		{
			// Fades out over the last 5% of the cycle: at jumpTime 0.975 alpha is 0.975 × 0.5 =
			// 0.4875.
			alpha *= 1.0f - (jumpTime - 0.95f)/0.05f;
		}
		if (m_Active)
		{
			m_Transform.localPosition = modeledPos;
			m_Sprite.color = new Color (1.0f, 1.0f, 1.0f, alpha);
		}
	}

	private void OnCameraSequenceEvent (string eventName)
	{
		if (GameController.SharedController.WobblesEnabled)
		{
			switch (eventName)
			{
			case "jump":
				m_Active = true;
				m_Renderer.enabled = true;
				break;
			case "introskip":
			case "introend":
				m_Active = false;
				m_Renderer.enabled = false;
				break;
			}
		}
		else
		{
			// With wobbles disabled, any event hides an active sprite whatever its name.
			if (m_Active)
			{
				m_Active = false;
				m_Renderer.enabled = false;
			}
		}
	}
}
