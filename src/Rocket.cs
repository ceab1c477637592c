/*
 * A rocket towed by a RocketMonkey through the monkey's DistanceJoint2D. It waits kinematic until
 * it crosses the right world edge, then ignites. While the joint holds a body, it is steered left
 * at m_Speed with an oscillating height. Once released, it falls under its default gravity plus an
 * upward force. Any contact except its own monkey makes it explode, which disables it and makes
 * the monkey fall. Disabling it awards a near miss if the player came close but the horse was not
 * hit.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Rocket : MonoBehaviour 
{
    public Vector2 m_UpwardsForce;
    public Oscillator m_ForceOscillator;
	public bool m_TestExplode;
	public RocketMonkey m_AttachedMonkey;
	public float m_Speed;
	public ParticleSystem m_ParticleSystem;

	private AudioSource m_AudioSource;
	private DistanceJoint2D m_DistanceJoint;
	private Rigidbody2D m_RigidBody;
	private Collider2D m_Collider;
	private tk2dSprite m_Sprite;
	private Transform m_Transform;
	/// <summary>
	/// Anchor of the steered path; its x drops each frame and the oscillator adds height to its y.
	/// </summary>
	private Vector3 m_IntialPosition;
	private float m_DefaultGravityScale;
	private float m_EngineTimeActive;
	private bool m_EngineOn;
	private bool m_HitHorse;
	private bool m_HasGeneratedNearMiss;

	public DistanceJoint2D DistanceJoint { get { return m_DistanceJoint; } }

	/// <summary>
	/// Set by InitClass, which must run before any rocket explodes.
	/// </summary>
	private static int s_RocketExplodeEffectIndex;

	void Awake()
	{
		m_Transform = transform;
		m_Sprite = GetComponent<tk2dSprite>();
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_DefaultGravityScale = m_RigidBody.gravityScale;
		m_AudioSource = GetComponent<AudioSource>();
		if(m_AttachedMonkey)
		{
			m_DistanceJoint = m_AttachedMonkey.GetComponent<DistanceJoint2D>();
		}
		m_Collider = collider2D;
	}

	public static void InitClass()
	{
		string rocketExplodeEffect = "Explosion";
		s_RocketExplodeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(rocketExplodeEffect.GetHashCode());
	}

	void OnEnable()
	{
		m_Collider.enabled = true;
		if(m_DistanceJoint)
		{
			m_DistanceJoint.enabled = true;
		}
		m_EngineOn = false;
		m_Transform.localEulerAngles = Vector3.zero;
		m_RigidBody.velocity = Vector2.zero;
		m_RigidBody.angularVelocity = 0.0f;
		// Kinematic with zero gravity keeps the rocket still until the engine ignites.
		m_RigidBody.isKinematic = true;
		m_RigidBody.gravityScale = 0.0f;
		m_IntialPosition = m_Transform.position;
        m_ForceOscillator.Reset();
		m_ParticleSystem.gameObject.SetActive(false);
		m_HasGeneratedNearMiss = false;
		m_HitHorse = false;
		m_EngineTimeActive = 0.0f;
		if(WarningManager.Instance != null)
		{	
			WarningManager.Instance.CreateWarningIcon(m_Transform);
        }

		// Playback starts silent; Update sets the real volume every frame.
		m_AudioSource.volume = 0.0f;
		m_AudioSource.Play();
	}

	void OnDisable()
	{
		WarningManager.Instance.DestroyWarningIcon(m_Transform);
		// The near-miss credit is evaluated here, so a near miss followed by hitting the horse
		// earns nothing.
		if(!m_HitHorse && m_HasGeneratedNearMiss)
		{
			GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.NearMisses, 10.0f);
			m_HasGeneratedNearMiss = false;
		}
	}
	
	void Update()
	{
		if(!m_EngineOn && GameController.SharedController)
		{
			float leftSide = 0.0f, rightSide = 0.0f;
			GameController.SharedController.GetWorldStartEndPositions(ref leftSide, ref rightSide);
			// The engine ignites once the rocket's x is less than the world's right edge.
			if(m_Transform.position.x < rightSide)
			{
				m_ParticleSystem.gameObject.SetActive(true);
				m_EngineOn = true;
				m_RigidBody.isKinematic = false;
			}
		}

		if(m_EngineOn)
		{
			m_EngineTimeActive += Time.deltaTime;
		}

		if(!m_HasGeneratedNearMiss)
		{
			// Squared distance under 5 means within about 2.24 units, which avoids a square root.
			float sqrDistance = ((Vector2)(m_Transform.position - GameController.CurrentPlayerPosition)).sqrMagnitude;
			if(sqrDistance < 5.0f)
			{
				PopupTextManager.sm_PopupTextManager.SpawnText("NEAR MISS!", false);
				m_HasGeneratedNearMiss = true;
			}
		}
		if(m_DistanceJoint.connectedBody && m_DistanceJoint.enabled)
		{
			m_RigidBody.gravityScale = 0.0f;
			if(m_EngineOn)
			{
				// With m_Speed 3 and a 0.02 s frame, the anchor moves 0.06 units left.
				m_IntialPosition.x -= m_Speed * Time.deltaTime;

				m_ForceOscillator.Update(Time.deltaTime);
				Vector3 targetPosition = m_IntialPosition;
                targetPosition.y += m_ForceOscillator.Offset;

                m_RigidBody.MovePosition(targetPosition);
			}
			else
			{
				// Before ignition the anchor follows the rocket, so the steered path starts from
				// wherever the rocket is at that moment.
				m_IntialPosition = m_Transform.position;
			}
		}

		Vector3 cameraPosition = GameController.SharedController.GameCameraTransform.position;
		float cameraWidth = GameController.SharedController.CameraWidth;
		// Maps x to -1 at the camera's left edge, 0 at its centre and +1 at its right edge; with
		// the camera at x 10 and width 20, x = 0 gives -1 and x = 20 gives +1.
		float cameraScale = -1.0f + 2.0f * ((m_Transform.position.x - (cameraPosition.x - cameraWidth * 0.5f)) / cameraWidth);
		float scaleDown = 1.0f;
		if(cameraScale < -1.0f)
		{
			// Past the left edge the sound fades to silence by -1.5, a quarter of a camera width
			// off screen.
			scaleDown = 1.0f - Mathf.Clamp01((Mathf.Abs(cameraScale) - 1.0f) / 0.5f);
			m_AudioSource.pitch = 0.95f;
		}
		else
		{
			// On screen the factor is 1.5·(1 - (s+1)/2), capped at 1: full up to s = -1/3, 0.75 at
			// the centre, 0 at the right edge. Past the right edge it is negative and the Clamp01
			// on the volume silences it.
			scaleDown = 1.0f - (cameraScale + 1.0f) / 2.0f;
			scaleDown = Mathf.Min(1.0f, scaleDown * 1.5f);
			m_AudioSource.pitch = 1.1f;
		}
		m_AudioSource.pan = Mathf.Clamp(cameraScale, -1.0f, 1.0f);
		// Volume ramps up over the first 0.5 s of engine time and is zero while the game is
		// paused.
		m_AudioSource.volume = Mathf.Clamp01(m_EngineTimeActive / 0.5f) * SFXManager.SharedManager.SFXVolume * (GameController.IsPaused ? 0.0f : 1.0f) * scaleDown;
	}

	void FixedUpdate()
	{
        // Once no body is attached, or the joint is off, the rocket becomes a dynamic body under
        // normal gravity and the upward force, with the oscillator's offset added.
        if(!m_DistanceJoint.connectedBody || !m_DistanceJoint.enabled)
        {
            m_RigidBody.gravityScale = m_DefaultGravityScale;
            m_RigidBody.isKinematic = false;
            m_RigidBody.AddForce((m_UpwardsForce + new Vector2(0.0f, m_ForceOscillator.Offset)) * Time.fixedDeltaTime);
        }
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		HandleCollision(collision.gameObject);
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		HandleCollision(collision.gameObject);
	}
	
	void HandleCollision(GameObject gameObject)
	{
		// Contact with its own monkey is ignored; anything else explodes the rocket, and the
		// player's horse also marks it as a hit.
		if(gameObject != m_AttachedMonkey.gameObject)
		{
			if(gameObject == GameController.SharedController.PlayerHorse.gameObject)
			{
				m_HitHorse = true;
			}
			Explode();
		}
	}

	private void Explode()
    {
		ParticleManager.SharedManager.TriggerEffect(s_RocketExplodeEffectIndex, m_Transform.position, Color.white);
		m_Collider.enabled = false;
		// Deactivating the object triggers OnDisable, where the near-miss check sees the
		// m_HitHorse flag set just before.
		gameObject.SetActive(false);
		m_AttachedMonkey.TriggerMonkeyFall();
		m_AudioSource.Stop();
	}
}
