/*
 * An explosive object, which can hang from a Balloon, that blows up on contact, can kill the
 * player horse, and is reset for reuse on each enable. Awake records the physics, scale, layer and
 * position defaults that OnEnable restores. SetInert can swap it to a harmless coconut, and
 * TriggerFall releases it from the balloon, after which Update watches for it entering the water.
 * HandleCollision filters contacts by layer before calling Explode, which hides and disables the
 * object once and raises OnExploded.
 */
using UnityEngine;

public class ExplodeScript : MonoBehaviour {

	public delegate void ExplosionEvent();
	
	public string m_ExplodeEffect;
	public float m_ScreenShakeDuration;
	public float m_ScreenshakeIntensity;
	
	public GameObject m_IgnoreCollisionParent;
	public GameObject m_IgnoreCollisionParent2;
		
	public bool m_IgnoreGroundCollisions;
	public bool m_IgnorePhysicsCollisions;
	public bool m_IgnorePhysicsCollidedCollisions;
	
	public bool m_DelayExplosion;
	public float m_ThrowDelayTime;
	
	public bool m_WaterCheckEnabled;
	public float m_WaterCheckOffset;
	
	public Balloon m_Balloon;
	
	/// <summary>
	/// Raised once per enable, after the renderer has been hidden and the collider disabled.
	/// </summary>
	public ExplosionEvent OnExploded;
	
	private tk2dSprite m_Sprite;
	private Collider2D m_Collider2D;
	private CircleCollider2D m_CircleCollider;
	
	private bool m_HasGeneratedNearMiss;
	private bool m_WasCloseEnoughForNearMiss;
	
	private Rigidbody2D m_RigidBody2D;
	private PhysicsObject m_PhysicsObject;
	private OceanObject m_OceanObject;
	
	private Transform m_Transform;
	private Transform m_BalloonTransform;
	
	private Vector3 m_InitialLocalPos;
	
	private Vector3 m_BalloonOffset;
	
	private int m_ExplodeEffectIndex = -1;
	
	private float m_ThrowTime;
	
	private float m_DefaultRadius;
	private float m_EnableTime;
	private Vector3 m_DefaultScale;
	/// <summary>
	/// Shared by every instance and looked up once; zero means not found, and SetInert does nothing
	/// while it stays zero.
	/// </summary>
	private static int m_CoconutSpriteID = 0;
	private int m_SpriteID;
	private bool m_HasExploded;
	private bool m_IsInert;
	private bool m_HasFallen;
	private bool m_HasHitWater;
	private Renderer m_Renderer;
	private float m_DefaultDrag;
	private float m_DefaultAngularDrag;
	private float m_DefaultGravityScale;
	private int m_DefaultLayer;
	private bool m_HasInitialized;
	
	private void Awake () {
		m_Transform = transform;
		
		m_DefaultScale = m_Transform.localScale;
			
		m_Sprite = GetComponent<tk2dSprite>();
		m_PhysicsObject = GetComponent<PhysicsObject>();
		m_Renderer = renderer;
		m_Collider2D = collider2D;
		m_CircleCollider = GetComponent<CircleCollider2D>();
		m_RigidBody2D = rigidbody2D;
		m_OceanObject = GetComponent<OceanObject>();
		m_DefaultDrag = m_RigidBody2D.drag;
		m_DefaultAngularDrag = m_RigidBody2D.angularDrag;
		m_DefaultGravityScale = m_RigidBody2D.gravityScale;
		m_DefaultLayer = gameObject.layer;
		
		m_InitialLocalPos = m_Transform.localPosition;
		
		// A default radius is recorded only for an exact CircleCollider2D, and SetInert casts the
		// collider to that type.
		if(m_Collider2D.GetType() == typeof(CircleCollider2D)) {
			m_DefaultRadius = (m_Collider2D as CircleCollider2D).radius;
		}
		
		if(m_Balloon) {
			m_BalloonTransform = m_Balloon.transform;
			// The world offset to the balloon is reapplied on each enable, so the two are reset
			// together.
			m_BalloonOffset = m_BalloonTransform.position - transform.position;
		}
		
		if(m_Sprite) {
			m_SpriteID = m_Sprite.spriteId;
			
			if(m_CoconutSpriteID == 0) {
				m_CoconutSpriteID = m_Sprite.Collection.GetSpriteIdByName("coconut");
			}
		}	
		
		m_HasInitialized = true;
	}
	
	private void Start() {
		if(ParticleManager.SharedManager) {
			// The effect is looked up by the hash of its name; -1 means no effect, and Explode
			// checks for that before triggering one.
			m_ExplodeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(m_ExplodeEffect.GetHashCode());
		}
		
		if(m_ExplodeEffectIndex == -1) {
			Debug.LogError("Could not find explode effect " + m_ExplodeEffect + " for object " + name);
		}
	}
	
	public void SetInert(bool isInert, float scale, float colliderScale) {
		if(m_Sprite && m_CoconutSpriteID != 0) {
			// Only a change of state acts, so repeated calls don't compound the scale. scale
			// multiplies the default scale, and colliderScale multiplies the default radius.
			if(!m_IsInert && isInert) {
				m_Transform.localScale = m_DefaultScale * scale;
				(m_Collider2D as CircleCollider2D).radius = m_DefaultRadius * colliderScale;
				m_Sprite.SetSprite(m_CoconutSpriteID);
				
				m_IsInert = true;
			}
			else if(m_IsInert && !isInert) {
				m_Transform.localScale = m_DefaultScale;
				(m_Collider2D as CircleCollider2D).radius = m_DefaultRadius;
				m_Sprite.SetSprite(m_SpriteID);
				
				m_IsInert = false;
			}
			
			// The PhysicsObject's inert flag and sparks are synced even when the state didn't
			// change.
			if(m_PhysicsObject) {
				m_PhysicsObject.m_IsInert = m_IsInert;
				
				if(m_PhysicsObject.m_SparksEmitter) {
					m_PhysicsObject.m_SparksEmitter.gameObject.SetActive(!m_IsInert);
				}
			}
		}
	}
	
	public void SetThrowTime() {
		// This starts the m_ThrowDelayTime window that OnTriggerEnter2D checks.
		m_ThrowTime = Time.time;
	}
	
	private void OnEnable() {
		if(m_OceanObject && m_WaterCheckEnabled) {
			m_OceanObject.enabled = false;
		}
		
		// Restores the original local position and the balloon's saved offset before the balloon
		// is reactivated.
		if (m_HasInitialized && m_Balloon) {
			m_Transform.localPosition = m_InitialLocalPos;
			m_BalloonTransform.position = m_Transform.position + m_BalloonOffset;
			m_Balloon.gameObject.SetActive(true);
		}
		
		m_EnableTime = Time.time;
		
		m_HasExploded = false;
		m_HasFallen = false;
		m_HasHitWater = false;
		
		if(m_Renderer != null) {
			m_Renderer.enabled = true;
		}		
			
		
		if(m_Collider2D != null) {
			m_Collider2D.enabled = true;
		}
		
		if(m_RigidBody2D) {
			m_RigidBody2D.angularVelocity = 0.0f;
			m_RigidBody2D.velocity = Vector2.zero;
		}
		
		// Undoes the water settings that Update applies.
		if(m_WaterCheckEnabled) {	
			m_RigidBody2D.angularDrag = m_DefaultAngularDrag;
			m_RigidBody2D.drag = m_DefaultDrag;
			m_RigidBody2D.gravityScale = m_DefaultGravityScale;
			gameObject.layer = m_DefaultLayer;
		}
		m_HasGeneratedNearMiss = false;
		m_WasCloseEnoughForNearMiss = false;
	}
	
	private void OnDisable() {
		if(m_OceanObject && m_WaterCheckEnabled) {
			m_OceanObject.enabled = false;
		}
	}
	
	private void Update () {
		// This check runs only after TriggerFall, and only until the first water hit.
		if(m_WaterCheckEnabled && !m_HasHitWater && m_HasFallen && OceanScript.Instance) {
			if(OceanScript.Instance.HasObjectFallenInWater(m_Renderer.bounds.center.y + m_WaterCheckOffset)) {
				// Heavy drag, halved velocities and zero gravity make the object settle in the
				// water.
				m_RigidBody2D.drag = 16.5f;
				m_RigidBody2D.angularDrag = 2.5f;
				m_RigidBody2D.velocity *= 0.5f;
				m_RigidBody2D.angularVelocity *= 0.5f;
				
				Vector3 position = m_Transform.position;
				
				m_HasHitWater = true;
		
				if(m_OceanObject) {
					m_OceanObject.enabled = true;
				}
				
				bool canSplash = GameController.SharedController != null && GameController.SharedController.ShouldTriggerParticleEffect(position.x) && m_Renderer && m_Renderer.enabled;
			
				m_RigidBody2D.gravityScale = 0.0f;
				
				// Tested after the halving, so the object must enter the water faster than 2 units
				// per second to get the splash sound and ocean force.
				if(m_RigidBody2D.velocity.sqrMagnitude > 1.0f) {
					if(GameController.SharedController && GameController.SharedController.ShouldTriggerParticleEffect(position.x)) {
						float soundPan = GameController.SharedController.CalculateSoundPan(position.x);
						SFXManager.SharedManager.m_SplashMedium.Play(SFXManager.SharedManager.SFXVolume, soundPan);
					}
					
					if(m_Renderer && m_Renderer.enabled) {
						OceanScript.Instance.AddForce(m_Transform.position.x, -0.5f, 0.5f, canSplash);
					}
				}
			}
		}
		
		if(!m_HasExploded && m_Renderer.enabled && !m_HasGeneratedNearMiss) {
			// Squared distance ignoring z; a value under 5 means within about 2.24 units.
			float dist = Vector2.SqrMagnitude(m_Transform.position - GameController.CurrentPlayerPosition);
			if(dist < 5.0f) {
				m_WasCloseEnoughForNearMiss = true;
			}
			else {
				// The popup fires when the player leaves that range, and only once per enable.
				if(m_WasCloseEnoughForNearMiss) {
					m_WasCloseEnoughForNearMiss = false;
					PopupTextManager.sm_PopupTextManager.SpawnText("NEAR MISS!", false);
					m_HasGeneratedNearMiss = true;
				}
			}
		}
	}
	
	public void TriggerFall() {
		// Needs m_Balloon. It frees rotation, disables the joint and moves the object to the
		// collided physics layer, whose layer rules then apply to later hits.
		m_RigidBody2D.fixedAngle = false;
		
		m_Balloon.DistanceJoint.enabled = false;
		gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
		m_HasFallen = true;
	}
	
	private void HandleCollision (GameObject gameObject, Vector2 position) {
		if(!m_IsInert) {
			if(gameObject != m_IgnoreCollisionParent && gameObject != m_IgnoreCollisionParent2) {	
				PhysicsObject physicsObject = null;
				bool toasty = false;
				// Each ignore flag removes its layers from the set that explodes. With
				// m_IgnoreGroundCollisions set, ground and ground-ocean hits don't explode, but
				// other layers still do.
				bool shouldExplode = (!m_IgnoreGroundCollisions || (gameObject.layer != GameController.s_GroundLayer && gameObject.layer != GameController.s_GroundOceanLayer))
					&& (!m_IgnorePhysicsCollisions || gameObject.layer != GameController.s_PhysicsObjectLayer)
					&& (!m_IgnorePhysicsCollidedCollisions || gameObject.layer != GameController.s_PhysicsObjectCollidedLayer);
				
				if(shouldExplode) {
					Explode(gameObject);
					toasty = true;
				}
				else if(gameObject.layer == GameController.s_PhysicsObjectLayer) {
					physicsObject = gameObject.GetComponent<PhysicsObject>();
					
					if(physicsObject && physicsObject.m_IsMonkey) {
						toasty = true;
						Explode(gameObject);
						physicsObject.HandleCollisionEvent(m_PhysicsObject, this.gameObject, position);	
						physicsObject.SpawnSmokeTrail();
						PopupTextManager.sm_PopupTextManager.SpawnText("TOASTY!", false);
					}
				}
			
				if(toasty) {
					// After an explosion, a monkey or animal on the collided or water layer gets
					// smoke, a popup and a push up and forward.
					if(gameObject.layer == GameController.s_PhysicsObjectCollidedLayer || gameObject.layer == GameController.s_PhysicsObjectCollidedLayer || gameObject.layer == GameController.s_PhysicsObjectWaterLayer) {
						if(!physicsObject) {
							physicsObject = gameObject.GetComponent<PhysicsObject>();
						}
						
						if(physicsObject) {
							if(physicsObject.m_IsMonkey || physicsObject.m_IsAnimal) {
								physicsObject.SpawnSmokeTrail();
								PopupTextManager.sm_PopupTextManager.SpawnText("TOASTY!", false);
								
								//kick it when its down
								if (physicsObject.CachedRigidBody != null)
									physicsObject.CachedRigidBody.AddForce(new Vector2(7.5f, 22.5f));
							}
						}
					}
				}
			}
		}
	}
	
	private void OnTriggerEnter2D (Collider2D collision) {
		if(!m_HasExploded && !m_IsInert) {
			// With m_DelayExplosion set, triggers within m_ThrowDelayTime of SetThrowTime are
			// ignored, except on the body, ground and ground-ocean layers.
			if(!m_DelayExplosion || Time.time - m_ThrowTime > m_ThrowDelayTime || collision.gameObject.layer == GameController.s_BodyLayer || collision.gameObject.layer == GameController.s_GroundLayer || collision.gameObject.layer == GameController.s_GroundOceanLayer) {
				// A trigger has no contact point, so the object's own position is passed as the
				// hit position.
				HandleCollision(collision.gameObject, m_Transform.position);
			}
		}
	}
	
	private void OnCollisionEnter2D (Collision2D collision) {
		if(!m_HasExploded && !m_IsInert) {
			// The first contact point is used as the hit position.
			HandleCollision(collision.gameObject, collision.contacts[0].point);
		}
	}
	
	public void Explode (GameObject gameObject) {
		if(m_Balloon) {		
			m_Balloon.DistanceJoint.enabled = false;
		}
		
		// These player checks run on every call, before the m_HasExploded guard. A body or leg hit
		// kills outright; otherwise the circle radius goes to TestExplosionDeath.
		if(gameObject.layer == GameController.s_BodyLayer || gameObject.layer == GameController.s_LegLayer) {
			GameController.SharedController.PlayerHorse.TriggerExplodeDeath(true, 1.0f);
		}
		else if (m_CircleCollider) {
			GameController.SharedController.PlayerHorse.TestExplosionDeath(m_Transform.position, m_CircleCollider.radius);
		}
		
		if(!m_HasExploded && !m_IsInert) {
			if(GameController.SharedController) {
				// Sound, shake and particles play only where ShouldTriggerParticleEffect allows
				// for this x. The hit pause also needs a valid effect index and a hit on the
				// horse.
				if(GameController.SharedController.ShouldTriggerParticleEffect(m_Transform.position.x)) {				
					
					float soundPan = GameController.SharedController.CalculateSoundPan(m_Transform.position.x);
					
					SFXManager.SharedManager.m_ExplosionSound.Play(SFXManager.SharedManager.SFXVolume, soundPan);
					
					GameController.SharedController.GameCamera.TriggerScreenShake(m_ScreenshakeIntensity, m_ScreenShakeDuration, GameCamera.ScreenShakeCause.Explosion, true);
					
					if(m_ExplodeEffectIndex >= 0) {
						ParticleManager.SharedManager.TriggerEffect(m_ExplodeEffectIndex, m_Transform.position, Color.white, false);
						
						if(gameObject == GameController.SharedController.PlayerHorse.gameObject) {
							GameController.SharedController.TriggerHitPause(true);
						}
					}
				}
			}
			
			if(m_PhysicsObject && m_PhysicsObject.m_SparksEmitter) {
				m_PhysicsObject.m_SparksEmitter.SetActive(false);
			}
			
			// The object stays active, but hiding the renderer and disabling the collider take it
			// out of play until its next enable.
			m_Renderer.enabled = false;
			
			m_HasExploded = true;
		
			m_Collider2D.enabled = false;
			
			if(OnExploded != null) {
				OnExploded();
			}
		}
		
	}
}
