/*
 * Runs a puffer fish that loops through Small, Growing, Big and Shrinking on per-state timers.
 * While growing or shrinking it scales its transform and one pupil, and near the end of Small it
 * flashes its sprite red. Touching the player's body or leg layer kills the horse and stops the
 * loop at the next Small. TriggerPufferFishFall frees it from its balloon, and after that Update
 * checks once for water entry, damping its physics and either sinking it or letting it float.
 * OnEnable restores the per-spawn flags, the balloon position and the physics defaults captured in
 * Awake.
 */
using UnityEngine;

public class PufferFish : MonoBehaviour 
{
	public Transform m_EyeLid = null;

	public enum PuffState
	{
		Small = 0,
		Growing = 1,
		Big = 2,
		Shrinking = 3,
		Max,
	}

	/// <summary>
	/// Length of the current state and its reciprocal, set together in SetPuffState, so progress
	/// through a state is m_Timer * m_InvStateTime.
	/// </summary>
	float m_StateTime = 0;
	float m_InvStateTime = 0;

	public float m_BigSize = 2;
	public float m_SmallTime = 2;
	public float m_GrowTime = 1;
	public float m_BigTime = 0.5f;
	public float m_ShrinkTime = 0.5f;
	public float m_PupilPuffScale = 1.6f;

	public AudioClip m_PuffUpClip;
	public AudioClip m_PuffDownClip;

	Collider2D m_Collider = null;
	AudioSource m_AudioSource = null;
	float m_AudioSourceVolume = 0;

	bool m_HasGeneratedNearMiss = false;
	bool m_WasCloseEnoughForNearMiss = false;

	Pupil[] m_Eyes = null;

	Transform m_BalloonTransform = null;
	Vector3 m_BalloonOffset = Vector3.zero;

	public Balloon m_Balloon = null;

	float m_CurrentScale = 1;
	Transform m_Transform = null;
	Transform m_WaterBubbles = null;
	tk2dSprite m_Sprite = null;
	Vector3 m_InitialScale = Vector3.zero;
	Vector3 m_InitialLocalPos = Vector3.zero;
	Rigidbody2D m_RigidBody = null;
	OceanObject m_OceanObject = null;
	Renderer m_Renderer = null;

	/// <summary>
	/// Starts at Max so that Awake's SetPuffState(Small) counts as a change and sets the Small
	/// timing; otherwise m_StateTime would stay 0.
	/// </summary>
	PuffState m_PuffState = PuffState.Max;
	float m_Timer = 0;
	float m_DefaultDrag = 0;
	float m_DefaultAngularDrag = 0;
	float m_DefaultGravityScale = 0;

	int m_FlashTimer = 0;
	int m_DefaultLayer = 0;
	public bool m_WaterCheckEnabled;
	public bool m_Floater = false;
	public float m_WaterCheckOffset = 0;
	bool m_HasFallen = false;
	bool m_HasInitialized = false;
	bool m_FlashActive = false;
	bool m_HasExploded = false;
	bool m_HasHitWater = false;

	void Awake()
	{
		m_Transform = transform;
		m_InitialScale = m_Transform.localScale;
		m_Sprite = GetComponent<tk2dSprite>();
		m_Eyes = GetComponentsInChildren<Pupil>(true);
		m_EyeLid.gameObject.SetActive(false);
		SetPuffState(PuffState.Small);

		m_RigidBody = GetComponent<Rigidbody2D>();
		m_Renderer = renderer;
		m_Collider = collider2D;
		m_OceanObject = GetComponent<OceanObject>();
		m_AudioSource = GetComponent<AudioSource>();
		m_AudioSourceVolume = m_AudioSource.volume;

		m_InitialLocalPos = m_Transform.localPosition;
		// These defaults are kept so that OnEnable can undo the drag, gravity and layer changes
		// made when the fish hits water.
		m_DefaultDrag = m_RigidBody.drag;
		m_DefaultAngularDrag = m_RigidBody.angularDrag;
		m_DefaultGravityScale = m_RigidBody.gravityScale;
		m_DefaultLayer = gameObject.layer;

		if (m_Balloon)
		{
			m_BalloonTransform = m_Balloon.transform;
			// World offset from fish to balloon, used by OnEnable to put the balloon back in the
			// same place relative to the fish.
			m_BalloonOffset = m_BalloonTransform.position - transform.position;
		}

		m_HasInitialized = true;
	}

	void OnEnable()
	{
		// The timer starts 0 to 1 s into the current state, so that state ends up to a second
		// early.
		m_Timer = Random.Range(0.0f, 1.0f);
		m_HasExploded = false;
		m_HasFallen = false;
		m_HasHitWater = false;
		m_HasGeneratedNearMiss = false;
		m_WasCloseEnoughForNearMiss = false;
		m_CurrentScale = 1;

		// With the water check on, OceanObject stays off until a floater reaches the water.
		if (m_OceanObject && m_WaterCheckEnabled)
		{
			m_OceanObject.enabled = false;
		}
		if (m_HasInitialized)
		{
			if (m_Balloon)
			{
				m_Transform.localPosition = m_InitialLocalPos;
				m_Balloon.transform.position = m_Transform.position + m_BalloonOffset;
				m_Balloon.gameObject.SetActive(true);
			}

			if (m_WaterCheckEnabled)
			{
				m_RigidBody.angularDrag = m_DefaultAngularDrag;
				m_RigidBody.drag = m_DefaultDrag;
				m_RigidBody.gravityScale = m_DefaultGravityScale;
				gameObject.layer = m_DefaultLayer;
			}
		}
	}

	void OnDisable()
	{
		if (m_WaterBubbles)
		{
			m_WaterBubbles = null;
		}
		if (m_OceanObject && m_WaterCheckEnabled)
		{
			m_OceanObject.enabled = false;
		}
	}

	void OnDestroy()
	{
		if (m_WaterBubbles)
		{
			m_WaterBubbles = null;
		}
	}

	void Update()
	{
		UpdatePuffState();
		UpdateFlash();

		// Runs only after TriggerPufferFishFall, and only once, because m_HasHitWater latches
		// true.
		if (m_WaterCheckEnabled && !m_HasHitWater && m_HasFallen)
		{
			if (OceanScript.Instance)
			{
				if (OceanScript.Instance.HasObjectFallenInWater(m_Renderer.bounds.center.y + m_WaterCheckOffset))
				{
					m_RigidBody.drag = 16.5f;
					if (!m_Floater)
					{
						m_RigidBody.angularDrag = 16.5f;
					}
					else
					{
						m_RigidBody.angularDrag = 2.5f;
					}
					m_RigidBody.velocity *= 0.5f;
					m_RigidBody.angularVelocity *= 0.5f;
					
					Vector3 objPos = m_Transform.position;
					m_HasHitWater = true;
					
					if (m_Floater && m_OceanObject)
					{
						m_OceanObject.enabled = true;
					}
					
					// Non-floaters move to the water layer and lose their collider, so
					// OnTriggerEnter2D can no longer kill the player.
					if (!m_Floater)
					{
						gameObject.layer = GameController.s_PhysicsObjectWaterLayer;
						m_Collider.enabled = false;
					}

					bool bubbleIsValid = (GameController.SharedController != null && GameController.SharedController.ShouldTriggerParticleEffect(objPos.x) &&
					                      m_Renderer && m_Renderer.enabled);

					if (PhysicsObject.s_WaterBubbleEffectIndex >= 0 && bubbleIsValid &&
					    !m_Floater)
					{
						m_WaterBubbles = ParticleManager.SharedManager.TriggerEffect(PhysicsObject.s_WaterBubbleEffectIndex, objPos, Color.white, false);
					}
					
					if (m_Floater)
					{
						m_RigidBody.gravityScale = 0;
					}
					
					// The splash and surface force need a speed above 1 after the halving, because
					// sqrMagnitude > 1 means magnitude > 1.
					if (m_RigidBody.velocity.sqrMagnitude > 1)
					{
						if (GameController.SharedController && GameController.SharedController.ShouldTriggerParticleEffect(objPos.x))
						{
							float pan = GameController.SharedController.CalculateSoundPan(objPos.x);
							SFXManager.SharedManager.m_SplashMedium.Play(SFXManager.SharedManager.SFXVolume, pan);
						}
						
						if (m_Renderer && m_Renderer.enabled)
						{
							OceanScript.Instance.AddForce(m_Transform.position.x, -0.5f, 0.5f, bubbleIsValid);
						}
					}
				}
			}
		}
		else
		{
			// This branch also runs before the fall and after water entry, so a spawned bubble
			// effect follows the fish every frame.
			if (m_WaterBubbles)
			{
				m_WaterBubbles.position = m_Transform.position;
			}
		}

		if (!m_HasGeneratedNearMiss)
		{
			// The threshold is a squared distance that grows with puff size; at scale 2 it is 10,
			// about 3.16 units. The popup fires once, on the first frame the player leaves the
			// zone after entering it.
			float sqDist = ((Vector2)(m_Transform.position - GameController.CurrentPlayerPosition)).sqrMagnitude;
			if (sqDist < (5 * m_CurrentScale))
			{
				m_WasCloseEnoughForNearMiss = true;
			}
			else if (m_WasCloseEnoughForNearMiss)
			{
				m_WasCloseEnoughForNearMiss = false;
				PopupTextManager.sm_PopupTextManager.SpawnText("NEAR MISS!", false);
				m_HasGeneratedNearMiss = true;
			}
		}
	}

	void UpdateFlash()
	{
		if (m_PuffState == PuffState.Small && !m_HasExploded)
		{
			// Counts frames rather than seconds, and it does not advance while the game is paused.
			if (Time.timeScale > 0) { m_FlashTimer++; }

			float lerpValue = Mathf.Clamp01(m_Timer * m_InvStateTime);

			float flashInTimer = 1;
			// The off period shortens as Small runs out: at lerp 0.5 it is 11 frames, at 0.9 it is
			// 3. The on period is always 2 frames, and flashing starts only after 20% of the Small
			// time.
			float flashOutTimer = 1 + ((20 * (1 - lerpValue)));

			if (lerpValue > 0.2f)
			{
				if (m_FlashActive && m_FlashTimer > flashInTimer)
				{
					m_FlashTimer = 0;
					SetFlashActive(!m_FlashActive);
				}
				else if (!m_FlashActive && m_FlashTimer > flashOutTimer)
				{
					m_FlashTimer = 0;
					SetFlashActive(!m_FlashActive);
				}
			}
		}
		else
		{
			SetFlashActive(false);
			m_FlashTimer = 0;
		}
	}

	void UpdatePuffState()
	{
		m_Timer += Time.deltaTime;

		switch (m_PuffState)
		{
		case PuffState.Growing:
			{
				// With m_BigSize 2 and a ratio of 0.5, scaleValue is 1.5, so the fish is 1.5 times
				// its initial scale.
				float normalizedValue = Mathf.Clamp01(m_Timer * m_InvStateTime);
				float ratio = MathHelpers.BounceTime(normalizedValue);

				float scaleValue = 1 + ((m_BigSize - 1) * ratio);
				m_Transform.localScale = m_InitialScale * scaleValue;

				// Maps scale 1..m_BigSize onto pupil scale 1..m_PupilPuffScale, so scale 1.5 gives
				// 1 + 0.6 * 0.5 / 1 = 1.3. The fish needs at least two Pupil children.
				m_Eyes[1].m_PupilScale = 1 + (((m_PupilPuffScale - 1) * ((scaleValue - 1)) / (m_BigSize - 1)));
				m_CurrentScale = scaleValue;
			}
			break;
		case PuffState.Shrinking:
			{
				float normalizedValue = Mathf.Clamp01(m_Timer * m_InvStateTime);
				// Shrinking mirrors Growing: the ratio falls from 1 to 0, so the scale returns to
				// 1.
				float ratio = 1 - MathHelpers.EaseValueOut(normalizedValue, 1);

				float scaleValue = 1 + ((m_BigSize - 1) * ratio);
				m_Transform.localScale = m_InitialScale * scaleValue;

				m_Eyes[1].m_PupilScale = 1 + (((m_PupilPuffScale - 1) * ((scaleValue - 1)) / (m_BigSize - 1)));
				m_CurrentScale = scaleValue;
			}
			break;
		case PuffState.Big:
			{
				if (m_HasExploded)
				{
					// Once the fish has exploded, Big ends on this frame and the fish moves
					// straight on to Shrinking.
					m_Timer = m_StateTime + 1;
				}
			}
			break;
		}

		if (m_Timer > m_StateTime)
		{
			// After an explosion the loop halts in Small, which also stops the flashing.
			if (m_HasExploded && m_PuffState == PuffState.Small)
			{
				return;
			}

			// Shrinking (3) + 1 is Max (4), which wraps round to Small.
			PuffState nextState = (PuffState)((int)m_PuffState + 1);
			if (nextState >= PuffState.Max)
			{
				nextState = PuffState.Small;
			}
			SetPuffState(nextState);
		}
	}

	void SetPuffState(PuffState newState)
	{
		float pan = 0;

		// Asking for the current state does nothing, so the timer is not reset.
		if (m_PuffState != newState)
		{
			switch (newState)
			{
			case PuffState.Small:
				{
					m_StateTime = m_SmallTime;
				}
				break;
			case PuffState.Big:
				{
					m_StateTime = m_BigTime;
					for (int i = 0; i < m_Eyes.Length; i++)
					{
						m_Eyes[i].m_LookType = Pupil.Looktype.Center;
					}
					
					m_EyeLid.gameObject.SetActive(true);
				}
				break;
			case PuffState.Growing:
				{
					pan = GameController.SharedController.CalculateUnClampedSoundPan(m_Transform.position.x);
					// The puff sound plays only when the unclamped pan lies within -1..1; the
					// state changes either way.
					if (pan >= -1f && pan <= 1)
					{
						m_AudioSource.pan = pan;
						m_AudioSource.volume = SFXManager.SharedManager.SFXVolume * m_AudioSourceVolume;
						m_AudioSource.clip = m_PuffUpClip;
						m_AudioSource.Play();
					}

					m_StateTime = m_GrowTime;
					
					for (int i = 0; i < m_Eyes.Length; i++)
					{
						m_Eyes[i].m_LookType = Pupil.Looktype.Center;
					}

					m_EyeLid.gameObject.SetActive(true);
				}
				break;
			case PuffState.Shrinking:
				{
					pan = GameController.SharedController.CalculateUnClampedSoundPan(m_Transform.position.x);
					if (pan >= -1f && pan <= 1)
					{
						m_AudioSource.pan = pan;
						m_AudioSource.volume = SFXManager.SharedManager.SFXVolume * m_AudioSourceVolume;
						m_AudioSource.clip = m_PuffDownClip;
						m_AudioSource.Play();
					}  

					m_StateTime = m_ShrinkTime;

					for (int i = 0; i < m_Eyes.Length; i++)
					{
						m_Eyes[i].m_LookType = Pupil.Looktype.Player;
					}

					m_EyeLid.gameObject.SetActive(false);
				}
				break;
			}

			m_InvStateTime = 1 / m_StateTime;
			m_PuffState = newState;
			m_Timer = 0;
		}
	}

	void SetFlashActive(bool flashActive)
	{
		if (flashActive != m_FlashActive)
		{
			if (flashActive)
			{
				m_Sprite.color = new Color(1f, 0.39f, 0.39f);
			}
			else
			{
				m_Sprite.color = new Color(1f, 1f, 1f);
			}

			m_FlashActive = flashActive;
		}
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		if (!m_HasExploded && GameController.SharedController != null)
		{
			// Only the body or leg layers kill the player, and m_HasExploded stops a second kill.
			if (collision.gameObject.layer == GameController.s_BodyLayer ||
			    collision.gameObject.layer == GameController.s_LegLayer)
			{
				SFXManager.SharedManager.m_HorseHit.Play(SFXManager.SharedManager.SFXVolume, GameController.SharedController.CalculateSoundPan(m_Transform.position.x), null);
				GameController.SharedController.PlayerHorse.TriggerExplodeDeath(false, 1f);
				m_HasExploded = true;
			}
		}
	}

	public void TriggerPufferFishFall()
	{
		// Needs m_Balloon to be set. It frees rotation, releases the balloon joint and arms the
		// water check in Update.
		m_RigidBody.fixedAngle = false;
		m_Balloon.DistanceJoint.enabled = false;
		gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
		m_HasFallen = true;
	}
}
