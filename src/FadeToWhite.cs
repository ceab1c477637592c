/*
 * Drives a full-screen colored quad that fades in and out around game state changes. After an
 * initial delay, Update moves m_FadeFraction toward 1 or 0 and writes it into the material alpha.
 * Once the quad is fully clear, Update hides the renderer and pushes the quad back in depth.
 * FadeToState fades in, switches the game state through GameController once fully opaque, and then
 * fades back out. FadeToFraction fades in only up to a cap, and scripted camera events can flip
 * the direction.
 */
using UnityEngine;

public class FadeToWhite : MonoBehaviour
{
	public FadeState m_FadeState = FadeState.FadeFromWhite;
	public float m_FadeSpeed = 1f;
	public float m_InitialDelay = 0.3f;
	public int m_ActiveZDepth = -15;
	public float m_FadeFraction = 1f;
	public Color m_Color;
	
	// Privates
	private Transform m_Transform;
	private Material m_Material;
	private MeshRenderer m_MeshRenderer;
	private float m_DelayTimer;
	/// <summary>
	/// Max means no state switch is pending.
	/// </summary>
	private GameController.GameState m_TargetState = GameController.GameState.Max;
	public float m_TargetFraction = -1f;
	private bool m_DisableOnFinish = false;
	private bool m_FullFade = true;
	
	public bool m_RespondToScriptedEvents;
	
	
	
	
	void Awake()
	{
		m_Transform = transform;
		m_MeshRenderer = GetComponent<MeshRenderer>();
		
		m_Material = m_MeshRenderer.materials[0];
		m_DelayTimer = m_InitialDelay;
		
		if (m_RespondToScriptedEvents)
		{
			ScriptedCameraSequence.OnScriptedCameraSequenceEvent += OnScriptedEvent;
		}
	}
	
	void OnDestroy()
	{
		ScriptedCameraSequence.OnScriptedCameraSequenceEvent -= OnScriptedEvent;
	}
	
	void Update()
	{
		if (m_DelayTimer > 0f)
		{
			m_DelayTimer -= Time.fixedDeltaTime;
		}
		else
		{
			// The switch waits for a frame after the fraction has reached 1, so the quad is fully
			// opaque for at least one frame before the state changes.
			if (m_TargetState != GameController.GameState.Max && m_FadeFraction >= 1f && m_FadeState == FadeState.FadeToWhite)
			{
				GameController.SharedController.SetGameState(m_TargetState);
				m_TargetState = GameController.GameState.Max;
				m_FadeState = FadeState.FadeFromWhite;
			}
			else
			{
				// Each frame moves the fraction by the fixed step times the speed, e.g. 0.02 per
				// frame at speed 1 with a 0.02 fixed step, up or down by direction.
				m_FadeFraction = Mathf.Clamp01(m_FadeFraction + Time.fixedDeltaTime * m_FadeSpeed * ((m_FadeState == FadeState.FadeToWhite) ? 1f : -1f));
				
				if (m_TargetFraction >= 0f)
				{
					// A non-negative target caps the fade; e.g. a target of 0.5 holds the quad at
					// half alpha.
					m_FadeFraction = Mathf.Clamp(m_FadeFraction, 0f, m_TargetFraction);
				}
			}
		}
		
		m_Material.color = new Color(m_Color.r, m_Color.g, m_Color.b, m_FadeFraction * m_Color.a);
		
		Vector3 tempPos = transform.localPosition;
		// Fully clear, the quad moves to z 15 and its renderer is switched off.
		if (m_FadeFraction <= 0f)
		{
			tempPos.z = 15f;
			m_MeshRenderer.enabled = false;
			
			if (m_DisableOnFinish)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			tempPos.z = m_ActiveZDepth;
			m_MeshRenderer.enabled = true;
		}
		m_Transform.localPosition = tempPos;
	}
	
	public void FadeToState(GameController.GameState targetState)
	{
		if (targetState != GameController.GameState.LegalScreen && targetState != GameController.GameState.LegalScreen2 && targetState != GameController.GameState.Intro)
		{
			SFXManager.SharedManager.m_MenuTransition.volume = SFXManager.SharedManager.SFXVolume * 0.75f;
			SFXManager.SharedManager.m_MenuTransition.Play();
		}
		
		m_FadeState = FadeState.FadeToWhite;
		m_TargetState = targetState;
		// A cap left by FadeToFraction would stop the fade short of the state switch.
		m_TargetFraction = -1f;
	}
	
	public void FadeToFraction(float fraction)
	{
		m_FadeState = FadeState.FadeToWhite;
		m_TargetFraction = fraction;
	}
	
	void OnScriptedEvent(string eventName)
	{
		switch (eventName)
		{
			case "fadein":
				m_FadeState = FadeState.FadeToWhite;
				break;
			
			case "fadeout":
				m_FadeState = FadeState.FadeFromWhite;
				break;
		}
	}
	
	public enum FadeState
	{
		FadeToWhite,
		FadeFromWhite
	}
}
