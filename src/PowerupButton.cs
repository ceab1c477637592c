/*
 * Turns one purchased store good into a tappable in-game power-up button. Start and the game-start
 * event read the good's balance to decide whether the button is active and to set its colours, and
 * purchase events refresh the count shown. Toggle calls Use while the button is active. Use
 * applies the effect only when the player's current state allows it, then takes one unit from the
 * store balance. When none are left, it forces the parent anchor inactive and fades the button to
 * grey.
 */
using UnityEngine;
using System.Collections;
using Soomla.Store;

public class PowerupButton : MonoBehaviour
{
	public tk2dSprite m_BGSprite;
	public tk2dSprite m_PowerupSprite;
	public tk2dTextMesh m_ItemCount;
	public string m_SaveGameID;
	public ParticleSystem m_ParticleSystem;
	public bool m_IsActive;
	private float m_ActiveFraction;
	public PowerUpType m_PowerupType;
	public tk2dButton m_Button;

	private VirtualGood m_VirtualGood;

	private float m_FadeSpeed = 10;
	public enum PowerUpType { Rocket, Jockey, CoinMultiplier, Magnet, BombBounce, ExtraLife };
	
	void Start()
	{
		StoreEvents.OnItemPurchased += OnItemPurchased;
		GameController.SharedController.OnGameStarted += OnGameStarted;
		// The as cast yields null for an item that is not a VirtualGood, and the balance reads
		// below need a non-null good.
		m_VirtualGood = StoreInfo.GetItemByItemId(m_SaveGameID) as VirtualGood;
		m_Button = GetComponent<tk2dButton>();
		UpdateText();
		m_IsActive = m_VirtualGood.GetBalance() > 0 ? true : false;
		m_ActiveFraction = m_IsActive ? 1.0f : 0.0f;
		UpdateColors();
	}
	
	void OnGameStarted()
	{
		m_IsActive = m_VirtualGood.GetBalance() > 0 ? true : false;
		m_ActiveFraction = m_IsActive ? 1.0f : 0.0f;
		// The parent anchor is hidden for the run when the balance is zero.
		transform.parent.GetComponent<UIAnchor>().m_ForceInactive = !m_IsActive;
		UpdateColors();
	}
	
	void OnItemPurchased(PurchasableVirtualItem item, string info)
	{
		// Only purchases whose info string equals this button's ID refresh the count.
		if (info == m_SaveGameID)
			UpdateText();
	}
	
	public void Use()
	{
		bool usedPowerup = false;
		switch(m_PowerupType)
		{
		case PowerUpType.Rocket:
			// Rocket, Jockey and Magnet apply only while the horse's PowerUpState equals
			// ChestScript.PowerupType.Max. Otherwise nothing is applied or taken.
			if (GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Max)
			{
				GameController.SharedController.PlayerHorse.ApplyPowerUp(ChestScript.PowerupType.Rocket);
				usedPowerup = true;
			}
			break;
		case PowerUpType.Jockey:
			if (GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Max)
			{
				GameController.SharedController.PlayerHorse.ApplyPowerUp(ChestScript.PowerupType.Jockey);
				usedPowerup = true;
			}
			break;
		case PowerUpType.CoinMultiplier:
			// The coin multiplier has no precondition, so a tap always consumes one unit.
			GameController.SharedController.PlayerHorse.SetCoinMultiplierActive();
			GameController.SharedController.m_CoinRing.gameObject.SetActive(true);
			usedPowerup = true;
			break;
		case PowerUpType.Magnet:
			if (GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Max)
			{
				GameController.SharedController.PlayerHorse.ApplyPowerUp(ChestScript.PowerupType.Magnet);
				usedPowerup = true;
			}
			break;
		case PowerUpType.BombBounce:
			// The bomb bounce plays the explosion sound, screen shake, death explosion and
			// particle effect at the player's position, but only outside game over.
			if (GameController.CurrentGameState != GameController.GameState.GameOver)
			{
				SFXManager.SharedManager.m_ExplosionSound.Play(SFXManager.SharedManager.SFXVolume, 0.0f, null);
				GameController.SharedController.GameCamera.TriggerScreenShake(1.0f, 0.4f, GameCamera.ScreenShakeCause.Explosion, true);
				GameController.SharedController.PlayerHorse.TriggerExplodeDeath(true, 2.0f);
				var effectIndex = ParticleManager.SharedManager.GetEffectIndex("Mine Explosion".GetHashCode());
				ParticleManager.SharedManager.TriggerEffect(effectIndex, GameController.CurrentPlayerPosition, Color.white, false, 0);
				usedPowerup = true;
			}
			break;
		case PowerUpType.ExtraLife:
			if (GameController.CurrentGameState != GameController.GameState.GameOver &&
			    GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
			{
				GameController.SharedController.PlayerHorse.ActivateExtraLife();
				usedPowerup = true;
			}
			break;
		}
		
		if (usedPowerup)
		{
			// One unit is taken only after an effect was applied, so a refused tap leaves the
			// balance untouched.
			m_VirtualGood.Take(1);
			UpdateText();
			m_IsActive = m_VirtualGood.GetBalance() > 0 ? true : false;
			// Full either way: the last one fades to grey from here in ToggleOff.
			m_ActiveFraction = 1.0f;
			UpdateColors();
			if (!m_IsActive)
			{
				// The flag is set before GameStateChange, so that call sees it.
				transform.parent.GetComponent<UIAnchor>().m_ForceInactive = true;
				transform.parent.GetComponent<UIAnchor>().GameStateChange();
				StartCoroutine("ToggleOff");
			}
		}
	}
	
	void OnEnable()
	{
		UpdateText();
	}
	
	void UpdateText()
	{
		if (m_ItemCount != null && m_VirtualGood != null)
		{
			int balance = m_VirtualGood.GetBalance();
			m_ItemCount.text = balance.ToString();
			// A zero balance marks the button invalid. The null checks let this run from OnEnable,
			// which Unity calls before Start has looked up the good.
			m_Button.m_ButtonInvalid = balance == 0;
		}
	}
	
	public void Toggle()
	{
		// Use is reached only while the last balance read was positive.
		if (m_IsActive)
			Use();
	}
	
	IEnumerator ToggleOff()
	{
		while (m_ActiveFraction > 0.0f)
		{
			// At m_FadeSpeed 10 a full fade takes 0.1 seconds. Clamp01 keeps the fraction in [0,
			// 1], so the loop ends exactly at 0.
			m_ActiveFraction = Mathf.Clamp01(m_ActiveFraction - Time.deltaTime * m_FadeSpeed);
			UpdateColors();
			yield return null;
		}
	}
	
	IEnumerator ToggleOn()
	{
		while (m_ActiveFraction < 1.0f)
		{
			m_ActiveFraction = Mathf.Clamp01(m_ActiveFraction + Time.deltaTime * m_FadeSpeed);
			UpdateColors();
			yield return null;
		}
	}
	
	void UpdateColors()
	{
		var grey = new Color32(150, 150, 150, 255);
		var white = new Color32(255, 255, 255, 255);
		var cyan = new Color32(98, 231, 249, 255);
		
		// A fraction of 0 gives a grey background and a light-grey icon, 1 gives cyan and white,
		// and values between blend linearly.
		m_BGSprite.color = Color32.Lerp(grey, cyan, m_ActiveFraction);
		grey = new Color32(200, 200, 200, 255);
		m_PowerupSprite.color = Color32.Lerp(grey, white, m_ActiveFraction);
	}
}
