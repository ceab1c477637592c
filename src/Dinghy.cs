/*
 * A balloon that holds a DinghyMonkey through the monkey's DistanceJoint2D. A hit by anything
 * other than that monkey or its exploding object pops it once, deactivates it and makes the monkey
 * fall. OnEnable restores the collider, joint and motion so the object can be reused.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Dinghy : MonoBehaviour
{		
	public bool m_TestExplode;
	public DinghyMonkey m_AttachedMonkey;
	
	private DistanceJoint2D m_DistanceJoint;
	private Rigidbody2D m_RigidBody;
	private Collider2D m_Collider;
	private Transform m_Transform;
	
	private bool m_HasExploded;
	
	private static int s_BalloonExplodeEffectIndex = -1;
	
	public DistanceJoint2D DistanceJoint {
		get	{
			return m_DistanceJoint;
		}
	}
	
	private void Awake () {
		m_Transform = transform;
		m_RigidBody = GetComponent<Rigidbody2D>();
		// m_AttachedMonkey must be assigned before Awake runs.
		m_DistanceJoint = m_AttachedMonkey.GetComponent<DistanceJoint2D>();
		m_Collider = collider2D;
	}
		
	public static void InitClass() {
		string effectName = "Balloon Explosion";
		s_BalloonExplodeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(effectName.GetHashCode());
	}
	
	private void OnEnable () {
		m_Collider.enabled = true;
		if(m_DistanceJoint != null) {
			m_DistanceJoint.enabled = true;
		}
		
		m_Transform.localEulerAngles = Vector3.zero;
		m_RigidBody.velocity = Vector2.zero;
		m_RigidBody.angularVelocity = 0.0f;
		m_HasExploded = false;
	}
	
	private void OnCollisionEnter2D (Collision2D collision) {
		HandleCollision(collision.gameObject);
	}
	
	private void OnTriggerEnter2D (Collider2D collision) {
		HandleCollision(collision.gameObject);
	}
	
	private void HandleCollision(GameObject gameObject) {
		if(gameObject != m_AttachedMonkey.gameObject) {
			// Contact with the monkey itself or with its exploding object is ignored.
			if(m_AttachedMonkey.m_ExplodingObject == null || gameObject != m_AttachedMonkey.m_ExplodingObject.gameObject) {
				Explode(gameObject == GameController.SharedController.PlayerHorse.gameObject);
			}
		}
	}
	
	private void Explode (bool isHorse) {
		if (!m_HasExploded) {
			// The effect and sound need a GameController, but the pop, deactivation and monkey
			// fall happen either way.
			if(GameController.SharedController) {
				ParticleManager.SharedManager.TriggerEffect(s_BalloonExplodeEffectIndex, m_Transform.position, Color.yellow, false);
				float soundPan = GameController.SharedController.CalculateSoundPan(m_Transform.position.x);
				SFXManager.SharedManager.m_BalloonPopSound.Play(SFXManager.SharedManager.SFXVolume, soundPan);
				
				// Only a hit by the player horse adds the hit pause.
				if (isHorse)
					GameController.SharedController.TriggerHitPause(true);
			}
			
			m_Collider.enabled = false;
			gameObject.SetActive(false);
			
			m_AttachedMonkey.TriggerMonkeyFall();
			
			m_HasExploded = true;
		}
	}
}
