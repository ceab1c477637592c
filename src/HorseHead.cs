/*
 * Swaps a horse's head sprite to match events raised by the grandparent Horse: its control state,
 * its puff state and its power-up. Start looks up one sprite id for each HeadState by the enum
 * member's name. Puffing up and down run as coroutines that fade the normal head as the puff
 * sprite shows and rotate the head level, both following the horse's PuffScale.
 */
using UnityEngine;
using System.Collections;


public class HorseHead : MonoBehaviour {
	
	public tk2dSprite m_HeadPuffSprite;
	
	private tk2dSprite m_Sprite;
	private Horse m_ParentHorse;
	private Transform m_Transform;
	
	public enum HeadState
	{
		headNormal,
		headSquint,
		headPuff,
		headGasp,
		Max,
	};
	
	/// <summary>
	/// Starts at Max, so the first SetHeadState call always swaps the sprite.
	/// </summary>
	private HeadState m_HeadState = HeadState.Max;
	
	private int[] m_SpriteFrames = new int[(int)HeadState.Max];
	
	private Vector3 m_InitialScale;
	
	// Use this for initialization
	void Start () {
		m_Transform = transform;
		m_Sprite = GetComponent<tk2dSprite>();
		m_ParentHorse =  transform.parent.parent.GetComponent<Horse>();
		
		m_ParentHorse.OnHorseStateChange += new Horse.HorseEvent(OnHorseStateChange);
		m_ParentHorse.OnPuffStateChange += new Horse.HorseEvent(OnPuffStateChange);
		m_ParentHorse.OnPowerupApply += new Horse.HorseEvent(OnHorsePowerupApply);
		
		m_HeadPuffSprite.gameObject.SetActive(false);

			
		// The sprite collection needs a sprite named exactly like each enum member; Max is only
		// the count and gets no entry.
		for (int i=0; i<(int)HeadState.Max; i++)
		{
			m_SpriteFrames[i] = m_Sprite.Collection.GetSpriteIdByName(((HeadState)i).ToString ());
		}

	}
	
	private void OnHorseStateChange()
	{
		// During the Rocket power-up, control-state changes leave the head as it is.
		if (m_ParentHorse.PowerUpState != ChestScript.PowerupType.Rocket)
		{
			switch (m_ParentHorse.CurrentControlState)
			{
			case Horse.ControlState.Accelerating:
			case Horse.ControlState.DoubleJumping:
				SetHeadState(HeadState.headSquint, false);
				break;
			case Horse.ControlState.Dead:
				SetHeadState(HeadState.headGasp, false);
				break;
			default:
				SetHeadState(HeadState.headNormal, false);
				break;
			}
		}
	}
	
	
	private void OnHorsePowerupApply()
	{

		switch (m_ParentHorse.PowerUpState)
		{
			case ChestScript.PowerupType.Rocket:
			if (m_ParentHorse.m_IsEngineOn)
			{
			    SetHeadState(HeadState.headGasp, false);
			}
			break;
		}
	}
	
	private IEnumerator StartPuffUp()
	{
		float startAngle = m_Transform.eulerAngles.z;
		// Wraps the angle into the range -180 to 180, so the Lerp turns the short way back to
		// level.
		if (startAngle > 180)
		{
			startAngle -= 360;
		}
		
		m_HeadPuffSprite.gameObject.SetActive(true);
		do
		{
			// Fade goes from 0 at PuffScale 0.25 to 1 at 0.35. For example, 0.3 gives 0.5, so the
			// head is half transparent.
			float fadeFraction = Mathf.Clamp01((m_ParentHorse.PuffScale - 0.25f) * 10);
			
			m_Sprite.color = new Color(1,1,1,1 - fadeFraction);
			m_Transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(startAngle, 0, m_ParentHorse.PuffScale));
			yield return null;
		}
		while (m_ParentHorse.PuffScale <= 1);
	}
	
	
	private IEnumerator StartPuffDown()
	{
		float startAngle = m_Transform.localEulerAngles.z;
		if (startAngle > 180)
		{
			startAngle -= 360;
		}

		do
		{
			float fadeFraction = Mathf.Clamp01((m_ParentHorse.PuffScale - 0.25f) * 10);
			m_Sprite.color = new Color(1,1,1,1 - fadeFraction);
			
			m_Transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(startAngle, 0, (1- m_ParentHorse.PuffScale)));
			yield return null;
		}
		while (m_ParentHorse.PuffScale > 0);
		
		// Once PuffScale reaches 0 or less, the head is snapped level and opaque and the puff
		// sprite is hidden.
		m_Transform.localEulerAngles = Vector3.zero;
		
		m_Sprite.color = Color.white;
		
		m_HeadPuffSprite.gameObject.SetActive(false);
	}
	
	private void OnPuffStateChange()
	{
		switch (m_ParentHorse.CurrentPuffState)
		{
		case Horse.PuffState.Burp:
			SetHeadState(HeadState.headPuff, false);
			break;
			
		case Horse.PuffState.PuffingUp:
			SetHeadState(HeadState.headPuff, false);
			StartCoroutine("StartPuffUp");
			break;
			
		case Horse.PuffState.BurpPause:
			SetHeadState(HeadState.headNormal, false);
			break;
			
		case Horse.PuffState.None:
			SetHeadState(HeadState.headNormal, false);
			break;
			
		case Horse.PuffState.PuffingDown:
			// Stops a running StartPuffUp first, so the two coroutines never write the rotation
			// and colour at the same time.
			StopAllCoroutines();
			StartCoroutine("StartPuffDown");
			break;
		}
		
	}

	private void SetHeadState(HeadState newState, bool forceUpdate)
	{
		if (m_HeadState != newState || forceUpdate)
		{
			m_Sprite.SwapSprite(m_SpriteFrames[(int)newState]);
			m_HeadState = newState;
		}
	}
}
