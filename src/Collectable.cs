/*
 * A pickup that adds m_Value to the score when the player's rigidbody touches it. Enabling resets
 * it and, with m_HasPhysics, gives it a random launch velocity under simple gravity. If the horse
 * already has the magnet, the pull starts at once; otherwise the coin waits for the horse's
 * powerup event. Collecting it plays effects and hides the renderer but leaves the object active,
 * and a later OnEnable makes it collectable again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Collectable : MonoBehaviour {
	
	public AudioClip m_CollectSound;
	public int m_Value;
	public bool m_HasPhysics;
	
	public float m_MaxVelocityX = -10.0f;
	public float m_MinVelocityX;
	public float m_MinVelocityY = 50.0f;
	public float m_MaxVelocityY = 120.0f;
	public float m_Gravity = 98.8f;
	
	public float m_OffsetDistanceScalar = 0.005f;
	
	protected static int s_CollectEffectIndex = 0;
	
	private bool m_HasBeenCollected;
	private bool m_MagnetEnabled;
	
	private MeshRenderer m_MeshRenderer;
	private tk2dSpriteAnimator m_SpriteAnimator;
	
	private Vector3 m_Velocity;
	private Transform m_Transform;
	private Rigidbody2D m_RigidBody;
	
	private void Awake () {
		m_Transform = transform;
		m_MeshRenderer = GetComponent<MeshRenderer>();
		m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
		
		CoinManager.RandomizeCoinRotations += AdjustClipOffset;
		
		m_RigidBody = rigidbody2D;
	}
	
	/// <summary>
	/// This must run once the ParticleManager exists and before any pickup, because every instance
	/// shares the cached effect index.
	/// </summary>
	public static void InitClass() {
		s_CollectEffectIndex = ParticleManager.SharedManager.GetEffectIndex("CoinCollect".GetHashCode());
	}
	
	public void AdjustClipOffset() {
		if (m_SpriteAnimator && !m_HasPhysics) {
			// The fractional part of x times the scalar is always in [0,1). It sets where the
			// animation starts, so coins at different x play out of step. At x = 150 with 0.005
			// the value is 0.75.
			float localOffset = m_Transform.position.x * m_OffsetDistanceScalar;
			m_SpriteAnimator.PlayFrom(localOffset - Mathf.Floor(localOffset));
		}
	}
	
	private void OnEnable () {
		m_HasBeenCollected = false;
		m_MeshRenderer.enabled = true;
		m_MagnetEnabled = false;
		
		if(m_HasPhysics) {
			m_Velocity.x = UnityEngine.Random.Range(m_MinVelocityX, m_MaxVelocityX);
			m_Velocity.y = UnityEngine.Random.Range(m_MinVelocityY, m_MaxVelocityY);
		}
		
		if(GameController.SharedController != null && GameController.SharedController.PlayerHorse != null) {
			if(GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Magnet) {
				StartCoroutine("UpdateMagnet");
			}
			else {
				// OnDisable removes this handler, so a reused object doesn't stack handlers.
				GameController.SharedController.PlayerHorse.OnPowerupApply += OnPowerupApply;
			}
		}
		if (m_HasPhysics)
			StartCoroutine("UpdatePhysics");

	}
	
	private void OnPowerupApply() {
		if(gameObject.activeSelf && GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Magnet) {
			StartCoroutine("UpdateMagnet");
		}
	}
	
	private void OnDisable () {
		if (m_SpriteAnimator != null && !m_HasPhysics) {
			m_SpriteAnimator.StopAndResetFrame();
		}
		if(GameController.SharedController != null && GameController.SharedController.PlayerHorse != null) {
			GameController.SharedController.PlayerHorse.OnPowerupApply -= OnPowerupApply;
		}
	}
	
	private IEnumerator UpdateMagnet () {
		while(GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Magnet) {
			// The pull aims one unit to the right of the player's position.
			Vector3 offset = (GameController.CurrentPlayerPosition + new Vector3(1.0f, 0.0f, 0.0f)) - m_Transform.position;
			// The pull is full within 5 units (squared distance 25) and zero beyond squared
			// distance 125. A squared distance of 75 gives 1 - 0.5 = 0.5.
			float distanceFactor = (1.0f - Mathf.Clamp01((offset.sqrMagnitude - 25.0f) / 100.0f));
			m_Velocity = offset.normalized * 12.5f;
			m_RigidBody.MovePosition(m_Transform.position + m_Velocity * Time.deltaTime * distanceFactor);
			yield return null;
		}	
	}
	
	private IEnumerator UpdatePhysics() {
		// This loop runs until the coroutine stops when the object is disabled. Each frame,
		// gravity is added to the velocity before the move.
		while(true) {
			m_Velocity.y -= m_Gravity * Time.deltaTime;
			m_RigidBody.MovePosition(m_Transform.position + m_Velocity * Time.deltaTime);
			yield return null;
		}
	}
	
	private void OnTriggerEnter2D (Collider2D collision) {
		// m_HasBeenCollected blocks a second score while the hidden coin is still active.
		if (!m_HasBeenCollected && GameController.SharedController != null && collision.rigidbody2D && collision.rigidbody2D == GameController.SharedController.PlayerRigidBody) {
			ParticleManager.SharedManager.TriggerEffect(s_CollectEffectIndex, m_Transform.position, Color.white, false);
		
			if(m_CollectSound != null) {
				AudioSource.PlayClipAtPoint(m_CollectSound, m_Transform.position);
			}
			
			m_HasBeenCollected = true;
			m_MeshRenderer.enabled = false;
			
			GameController.SharedController.PlayerHorse.AddScore(m_Value);
			SFXManager.SharedManager.PlaySFX(ref SFXManager.SharedManager.m_CoinCollect);
		}
	}
}
