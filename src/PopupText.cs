/*
 * Animates one floating text popup through activating, pausing and deactivating phases, then
 * deactivates its own object. Phases advance by unscaled time, so the popup keeps running while
 * the game is paused. Reaching Max resets every fraction, so the next activation starts fresh.
 */
using UnityEngine;

public class PopupText : MonoBehaviour
{
	public float m_ActivationAlphaScale = 1f;
	public float m_DeactivationAlphaScale = 1f;
	public Vector3 m_StartOffset;
	public Vector3 m_EndOffset;
	public PopupTextState m_State;
	public float m_PauseDuration;
	public float m_ActivationSpeed;
	public float m_DeactivateSpeed;
	
	// Privates
	private Vector3 m_InitialPosition;
	private Transform m_Transform;
	private float m_ActivateFraction;
	private float m_DeactivateFraction;
	private float m_PauseTime;
	private int m_HashCode;
	private tk2dTextMesh m_TextMesh;
	
	
	
	
	void Awake()
	{
		m_Transform = transform;
		m_InitialPosition = m_Transform.localPosition;
		m_TextMesh = GetComponent<tk2dTextMesh>();
		
		gameObject.SetActive(false);
	}
	
	public void SetText(string text)
	{
		// Only update the text mesh if it needs to be changed!
		int newHash = text.GetHashCode();
		if (newHash != m_HashCode)
		{
			m_TextMesh.text = text;
			m_HashCode = newHash;
		}
	}
	
	public void CancelPause()
	{
		if (m_State != PopupTextState.Max)
		{
			// Ends the pause on the next Pausing update so older popups make way; if the popup is
			// still activating, its pause is skipped once reached.
			m_PauseTime = m_PauseDuration;
		}
	}
	
	void Update()
	{
		float oscColorScale = 1f;
		
		switch (m_State)
		{
			case PopupTextState.Activating:
			{
				m_ActivateFraction = Mathf.Min(1f, m_ActivateFraction + Time.unscaledDeltaTime * m_ActivationSpeed);
				if (m_ActivateFraction >= 1f)
				{
					// The enum order is the phase sequence, so adding one steps to the next phase.
					m_State = m_State + 1;
				}
				
				oscColorScale = m_ActivateFraction * m_ActivationAlphaScale;
				m_TextMesh.color = new Color(1f, 1f, 1f, oscColorScale);
			}
			break;
			
			case PopupTextState.Pausing:
			{
				m_PauseTime += Time.unscaledDeltaTime;
				if (m_PauseTime >= m_PauseDuration)
				{
					m_State = m_State + 1;
				}
			}
			break;
			
			case PopupTextState.Deactivating:
			{
				m_DeactivateFraction = Mathf.Min(1f, m_DeactivateFraction + Time.unscaledDeltaTime * m_DeactivateSpeed);
				if (m_DeactivateFraction >= 1f)
				{
					m_State = m_State + 1;
				}
				
				// With a deactivation alpha scale of 2, alpha reaches zero at fraction 0.5,
				// halfway through the move.
				oscColorScale = Mathf.Clamp01(1f - m_DeactivateFraction * m_DeactivationAlphaScale);
				m_TextMesh.color = new Color(1f, 1f, 1f, oscColorScale);
			}
			break;
			
			case PopupTextState.Max:
			{
				m_DeactivateFraction = 0f;
				m_ActivateFraction = 0f;
				m_PauseTime = 0f;
				
				m_State = PopupTextState.Activating;
				
				gameObject.SetActive(false);
			}
			break;
		}
		
		Vector3 tempPos = m_InitialPosition;
		// The start offset shrinks to zero while activating and the end offset grows while
		// deactivating; at deactivate fraction 0.5 the text sits halfway along m_EndOffset.
		tempPos += m_StartOffset * (1f - m_ActivateFraction);
		tempPos += m_EndOffset * m_DeactivateFraction;
		m_Transform.localPosition = tempPos;
	}
	
	public enum PopupTextState
	{
		Activating,
		Pausing,
		Deactivating,
		Max
	}
}
