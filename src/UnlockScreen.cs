/*
 * Plays a timed unlock animation for a tk2d item sprite and caption over a fading background.
 * Setting m_ForcePlay makes Update restart Activate, which plays a sound and particles, raises the
 * background alpha, spins and scales the icon in, bounces the text into place, flashes the
 * background once and reports achievement progress. After the animation and m_WaitTime, Activate
 * starts DeActivate, which stops the particles and fades everything out; m_ForceStop jumps
 * straight to that fade. IsActive is set at the start of Activate and cleared when DeActivate
 * finishes.
 */
using System.Collections;
using UnityEngine;

public class UnlockScreen : MonoBehaviour 
{
	#region CUSTOM
	public ParticleSystem m_Confetti;
	public ParticleSystem m_ShinyParticles;
	
	public tk2dSprite m_Item;
	
	public tk2dTextMesh m_PurchasedText;
	public Renderer m_Background;
	public float m_AdditionalTextOffset;
	public float m_AchievementBoost;
	#endregion
	
	private Material m_BackgroundMaterial;
	public float m_BackgroundActivationSpeed = 1.0f;
	public float m_TextSpeed = 1.0f;
	public float m_IconSpeed = 1.0f;
	public float m_IconShrinkSpeed = 1f;
	public float m_DeactivateSpeed = 1.0f;
	
	public float m_IconGrowScale = 1.0f;
	public float m_MaxAlpha = 0.5f;
	public float m_TextOffset;
	public float m_NumSpins = 3f;
	
	public float m_FlashLength = 0.1f;
	
	private Transform m_ItemTransform;
	private Transform m_PurchasedTextTransform;
	
	private Vector3 m_PurchasedTextDefaultPos;
	private Vector3 m_InitialItemScale;
	
	public float m_WaitTime = 1.0f;
	
	private bool m_IsActive;
	public bool IsActive
	{
		get
		{
			return m_IsActive;
		}
	}
	
	public bool m_ForcePlay;
	public bool m_ForceStop;
	
	// Use this for initialization
	void Start () 
	{
		// Renderer.material gives this renderer its own material instance, so the color changes
		// below affect only this background.
		m_BackgroundMaterial = m_Background.material;
		m_BackgroundMaterial.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
		
		m_ItemTransform = m_Item.transform;
		m_PurchasedTextTransform = m_PurchasedText.transform;
		
		// Rest position and scale are captured once; Activate offsets and scales relative to them
		// every frame.
		m_PurchasedTextDefaultPos = m_PurchasedTextTransform.localPosition;
		m_InitialItemScale = m_ItemTransform.localScale;
		
		m_BackgroundMaterial.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
		m_Item.color = new Color(1f, 1f, 1f, 0f);
		m_PurchasedText.color = new Color(1f, 1f, 1f, 0f);
	}
	
	private IEnumerator Activate()
	{
		m_IsActive = true;
		//play sound
		SFXManager.SharedManager.PlaySFX(ref SFXManager.SharedManager.m_ShopPurchaseSound);
		m_Confetti.Play();
		m_ShinyParticles.Play();
		float activateFraction = 0f;
		float textFraction = 0f;
		float iconFraction = 0f;
		float iconShrinkFraction = 0f;
		float flashTimer = 0f;
		bool hasPlayedParticles = false;
		bool hasPlayedFlash = false;
		bool flashActive = false;
		m_Item.color = Color.white;
		m_PurchasedText.color = Color.white;
		// Each fraction reaches 1 after 1/speed seconds, but the shrink only begins once the icon
		// fraction is full. For example, with every speed at 1, the loop lasts about two seconds.
		while(activateFraction < 1f || textFraction < 1f || iconFraction < 1f || iconShrinkFraction < 1f)
		{
			activateFraction = Mathf.Clamp01(activateFraction + Time.deltaTime * m_BackgroundActivationSpeed);
			textFraction = Mathf.Clamp01(textFraction + Time.deltaTime * m_TextSpeed);
			iconFraction = Mathf.Clamp01(iconFraction + Time.deltaTime * m_IconSpeed);
			if(iconFraction >= 1f)
			{
				iconShrinkFraction = Mathf.Clamp01(iconShrinkFraction + Time.deltaTime * m_IconShrinkSpeed);
				if(!hasPlayedParticles)
				{
					hasPlayedParticles = true;
				}
			}
			// The first frame the background is fully faded in starts the single flash and adds
			// 100 to BuyOneItem. BuyEveryItem is incremented only when m_AchievementBoost is
			// nonzero.
			if(activateFraction >= 1f && !hasPlayedFlash)
			{
				flashActive = true;
				hasPlayedFlash = true;
				GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.BuyOneItem, 100f);
				if(m_AchievementBoost != 0)
				{
					GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.BuyEveryItem, m_AchievementBoost);
				}
			}
			if(flashActive)
			{
				flashTimer += Time.deltaTime;
				if(flashTimer > m_FlashLength)
					flashActive = false;
				// The first half of the flash eases from black toward white, and the second half
				// eases back. For example, with m_FlashLength 0.1 and flashTimer 0.075, the
				// fraction 0.75 becomes 1 - (0.25 * 2) = 0.5 before easing.
				float flashFraction = flashTimer / m_FlashLength;
				if(flashFraction < 0.5f)
				{
					flashFraction = flashFraction * 2f;
					flashFraction = MathHelpers.EaseValueIn(flashFraction, 1f);
				}
				else
				{
					flashFraction = flashFraction - 0.5f;
					flashFraction = flashFraction * 2f;
					flashFraction = 1f - flashFraction;
					flashFraction = MathHelpers.EaseValueOut(flashFraction, 1f);
				}
				Color32 backGroundColor = Color32.Lerp(Color.black, Color.white, flashFraction);
				// Color32 alpha is a byte, so the 0-1 alpha is scaled by 255. The flash only
				// starts after activateFraction reaches 1, so this is m_MaxAlpha at full strength.
				backGroundColor.a = (byte)(255f * m_MaxAlpha * activateFraction);
				m_BackgroundMaterial.SetColor("_Color", backGroundColor);
				
			}
			else
				m_BackgroundMaterial.SetColor("_Color", new Color(0f, 0f, 0f, m_MaxAlpha * activateFraction));
			
			// Turns the icon m_NumSpins full turns clockwise as iconFraction goes from 0 to 1. For
			// example, 3 spins at fraction 0.5 gives -540 degrees.
			m_ItemTransform.localEulerAngles = new Vector3(0f, 0f, m_NumSpins * -360f * iconFraction);
			// Size grows with iconFraction, times a factor 1 + (m_IconGrowScale - 1) * (1 - eased
			// shrink). That factor moves from m_IconGrowScale toward 1 as the eased shrink value
			// rises toward 1.
			m_ItemTransform.localScale = m_InitialItemScale * iconFraction * (1 + ((m_IconGrowScale - 1)* (1 - MathHelpers.EaseValueOut(iconShrinkFraction, 1f))));
			// The text rests m_AdditionalTextOffset above its default position, plus m_TextOffset
			// scaled by 1 minus the bounce curve of textFraction.
			m_PurchasedTextTransform.localPosition = m_PurchasedTextDefaultPos + new Vector3(0f, m_AdditionalTextOffset, 0f) + new Vector3(0f, m_TextOffset, 0f) * (1 - MathHelpers.BounceTime(textFraction));
			yield return null;
		}
		// Holds the finished pose for m_WaitTime seconds before the fade starts.
		float waitTime = 0f;
		while(waitTime < m_WaitTime)
		{
			waitTime += Time.deltaTime;
			yield return null;
		}
		// Started by name so that Update's StopCoroutine("DeActivate") can cancel it.
		StartCoroutine("DeActivate");
	}
	
	private IEnumerator DeActivate()
	{
		float deactivateFraction = 0f;
		m_Confetti.Stop();
		m_ShinyParticles.Stop();
		while(deactivateFraction < 1f)
		{
			// The fade is linear over 1/m_DeactivateSpeed seconds. For example, a speed of 2 gives
			// a half-second fade.
			deactivateFraction += Time.deltaTime * m_DeactivateSpeed;
			m_BackgroundMaterial.SetColor("_Color", new Color(0f, 0f, 0f, m_MaxAlpha * (1f - deactivateFraction)));
			m_Item.color = new Color(1f, 1f, 1f, 1f - deactivateFraction);
			m_PurchasedText.color = new Color(1f, 1f, 1f, 1f - deactivateFraction);
			yield return null;
		}
		// Only a fade that runs to completion clears the flag.
		m_IsActive = false;
	}
	
	void Update () 
	{
		// Flags are cleared once acted on, so each set starts one run and ends the one before.
		if(m_ForcePlay)
		{
			StopCoroutine("Activate");
			StopCoroutine("DeActivate");
			StartCoroutine("Activate");
			m_ForcePlay = false;
		}
		if(m_ForceStop)
		{
			StopCoroutine("Activate");
			StopCoroutine("DeActivate");
			StartCoroutine("DeActivate");
			m_ForceStop = false;
		}
	}
}
