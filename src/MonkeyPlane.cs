/*
 * Drives a plane that waits kinematic and weightless until its left edge crosses the world's right
 * bound, then flies left along a path whose x falls at m_Speed and whose y follows an oscillator.
 * It carries a separate object at a fixed offset and releases it once the player is below, to the
 * left and within m_MineDropDistance. Any collision or trigger with something other than that
 * carried object makes it explode: the collider turns off, gravity returns, smoke shows and
 * FixedUpdate pushes it with a force. The engine sound is panned and faded from its place on
 * screen. OnEnable restores the start state, so the plane can be reused.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]

public class MonkeyPlane : MonoBehaviour 
{
    public Vector2          m_UpwardsForce;
    public Oscillator       m_ForceOscillator;
    public bool             m_TestExplode;
    public Transform        m_SmokeParticles;
    public ParticleSystem   m_SmokeParticleSystem;
    public Vector2          m_ExplodeForce;
    public MonkeyHead       m_MonkeyHead;
    public Transform        m_Propellor;
    public float            m_PropellorSpeed;

    public ExplodeScript m_ExplodeObject;
    public float m_MineDropDistance;

    public float m_Speed;

    AudioSource m_AudioSource;
    
    Rigidbody2D     m_RigidBody;
    Rigidbody2D     m_ExplodeObjectRigidBody;
    PhysicsObject   m_ExplodeObjectPhysics;
    PhysicsObject   m_PhysicsObject;
    Transform       m_ExplodeTransform;

    Collider2D m_Collider;
    Transform m_Transform;

    bool            m_HasExploded;
    bool            m_HasDroppedMine;
    bool            m_EngineOn;
    float           m_PropAngle;
    float           m_EngineTimeActive;

    float           m_DefaultGravityScale;

    Vector3         m_ExplodeTransformOffset;
    Vector3         m_InitialPosition;

    Vector3 m_ExplodeObjectOffset;
    
    float m_Width;

    static int s_PlaneExplodeEffectIndex;

    void Awake()
    {
        m_Transform                      = transform;
        m_RigidBody                      = GetComponent<Rigidbody2D>();
        m_DefaultGravityScale            = m_RigidBody.gravityScale;
        m_PhysicsObject                  = GetComponent<PhysicsObject>();
        m_Collider                       = collider2D;
        m_ExplodeTransform               = m_ExplodeObject.transform;
        m_ExplodeObjectRigidBody         = m_ExplodeObject.GetComponent<Rigidbody2D>();
        m_ExplodeObjectPhysics           = m_ExplodeObject.GetComponent<PhysicsObject>();
        // The carried object's offset is taken from the scene layout once and is reused to
        // reposition it in OnEnable and while it is carried.
        m_ExplodeTransformOffset         = m_ExplodeTransform.position - m_Transform.position;
        // extents.x is half the rendered width; it is used to test the plane's left edge.
        m_Width                          = renderer.bounds.extents.x;
        m_AudioSource                    = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Caches the particle effect index for the hash of the effect's name;
    /// ParticleManager.SharedManager must exist before this is called.
    /// </summary>
    public static void InitClass()
    {
        string effectName = "Explosion";
        s_PlaneExplodeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(effectName.GetHashCode());
    }

    void OnEnable()
    {
        m_EngineTimeActive   = 0.0f;
        m_Transform.localEulerAngles   = Vector3.zero;
        // The plane is snapped back to its parent's origin, and m_InitialPosition below is read
        // after this reset.
        m_Transform.localPosition      = Vector3.zero;
        m_ExplodeTransform.position    = m_Transform.position + m_ExplodeTransformOffset;
        m_RigidBody.velocity           = Vector2.zero;
        m_RigidBody.angularVelocity    = 0.0f;
        m_SmokeParticles.gameObject.SetActive(false);
        m_HasExploded                  = false;
        m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Normal);
        m_SmokeParticleSystem.Play();
        m_HasDroppedMine               = false;
        // Kinematic with zero gravity keeps the plane hovering in place until Update turns the
        // engine on.
        m_RigidBody.isKinematic        = true;
        m_ExplodeObjectRigidBody.isKinematic = true;
        m_InitialPosition              = m_Transform.position;
        m_ForceOscillator.Reset();
        m_EngineOn                     = false;
        m_RigidBody.gravityScale       = 0.0f;
        // The sound starts silent; Update raises the volume as m_EngineTimeActive grows.
        m_AudioSource.volume           = 0.0f;
        m_AudioSource.Play();
    }

    void Update()
    {
        if (m_EngineOn == false)
        {
            float left  = 0.0f; 
            float right = 0.0f;

            if (GameController.SharedController != null)
            {
                // Fills left and right by reference with the current world bounds.
                GameController.SharedController.GetWorldStartEndPositions (ref left, ref right);

                // The engine starts once the left edge passes the right bound: x 32 and half-width
                // 1.5 give 30.5, which does not start it against a right bound of 30.
                if (m_Transform.position.x - m_Width < right)
                {
                    m_EngineOn                   = true;
                    m_RigidBody.isKinematic      = false;
                }
            }
            else
            {
                // Without a GameController the engine starts at once, but the rigidbody stays
                // kinematic.
                m_EngineOn                   = true;
            }
        }
        else
        {
            m_EngineTimeActive += Time.deltaTime;
        }

        if (m_HasExploded == false)
        {
            m_PropAngle += m_PropellorSpeed * Time.deltaTime;
            m_Propellor.transform.localEulerAngles = new Vector3(m_PropAngle, 0.0f, 0.0f);
        }

        if (m_PhysicsObject.HasHitWater == true)
        {
            m_SmokeParticleSystem.Stop();
        }

        if (m_HasDroppedMine == false)
        {
            Vector3 playerPosition = GameController.CurrentPlayerPosition;
            Vector3 currentPosition = m_Transform.position;

            // Squared distance is compared with the squared drop distance, so no square root is
            // needed: a distance of 5 gives 25, below 36 for a drop distance of 6.
            float distanceToPlayer = (Vector3.SqrMagnitude(GameController.CurrentPlayerPosition - m_Transform.position));
            if (playerPosition.x < currentPosition.x &&
                playerPosition.y < currentPosition.y &&
                distanceToPlayer < m_MineDropDistance * m_MineDropDistance)
            {
                m_ExplodeObjectRigidBody.isKinematic      = false;
                // The released object moves left at the plane's own flying speed.
                m_ExplodeObjectRigidBody.velocity  = new Vector2(-m_Speed, 0.0f);
                m_ExplodeObjectPhysics.ResetForDrop();
                m_HasDroppedMine = true;
            }
        }

        if (m_HasExploded == false && m_EngineOn == true)
        {
            m_ForceOscillator.Update(Time.deltaTime);
            // The path position is copied before m_InitialPosition moves, so each frame uses the
            // previous x. The path ignores any drift from the physics.
            Vector3 position = m_InitialPosition;
            m_InitialPosition.x -= m_Speed * Time.deltaTime;
            position.y += m_ForceOscillator.Offset;
            m_RigidBody.MovePosition(position);

            if (m_HasDroppedMine == false)
            {
                // Until it is dropped, the carried object is moved along with the plane at its
                // original offset.
                m_ExplodeObjectRigidBody.MovePosition(position + m_ExplodeTransformOffset);
            }
        }

        if (GameController.SharedController == null)
        {
            return;
        }

        Vector3 cameraPos = GameController.SharedController.GameCameraTransform.position;
        float cameraWidth = GameController.SharedController.CameraWidth;
        // Maps the plane's x to -1 at the camera's left edge and 1 at its right edge: camera x 0,
        // width 20 and plane x 5 give -1 + 2 * (15 / 20) = 0.5.
        float x = -1.0f + 2.0f * ((m_Transform.position.x - (cameraPos.x - cameraWidth * 0.5f))/ cameraWidth);
        
        float volDampen = 1.0f;
        if (x < -1.0f)
        {
            // Beyond the left edge the sound fades out linearly over half a screen: x -1.25 gives
            // 0.5, and x -1.5 or less gives 0.
            volDampen = 1.0f - Mathf.Clamp01(((Mathf.Abs(x)-1.0f)/0.5f));

            m_AudioSource.pitch = 0.95f;
        }
        else
        {
            // On screen, quieter toward the right: x 0.5 gives 0.25 * 1.5 = 0.375, and x -1 gives
            // 1. Past the right edge the value turns negative, and the final Clamp01 silences it.
            volDampen = 1.0f - (x + 1.0f) / 2.0f;
            volDampen = Mathf.Min(1.0f, volDampen * 1.5f);
            m_AudioSource.pitch = 1.1f;
        }
        
        m_AudioSource.pan = Mathf.Clamp(x, -1.0f, 1.0f);
        // Fades in over the first 0.25 s of engine time up to 0.6 of the SFX volume, and is zero
        // while paused.
        m_AudioSource.volume = Mathf.Clamp01(m_EngineTimeActive / 0.25f) * 0.6f * SFXManager.SharedManager.SFXVolume * (GameController.IsPaused ? 0.0f : 1.0f) * volDampen;
    }

    void FixedUpdate()
    {
        if (m_HasExploded)
        {
            // This runs only after the explosion, so m_ExplodeForce is always added here.
            Vector2 force = m_UpwardsForce + (m_HasExploded ? m_ExplodeForce : Vector2.zero);

            Vector2 position = m_SmokeParticles.position;
            Vector2 fixedForce = force * Time.fixedDeltaTime;
            // The force is scaled by the fixed step and turned into the plane's local axes, so it
            // follows the plane's tilt; it is applied at the smoke's position.
            Vector2 rotatedForce = (Vector2)(m_Transform.right * fixedForce.x + m_Transform.up * fixedForce.y);

            m_RigidBody.AddForceAtPosition (rotatedForce, position);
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
        Explode(gameObject);
    }

    void Explode(GameObject gameObject)
    {
        // Repeat hits and contact with its own carried object are ignored.
        if (m_HasExploded == false && gameObject != m_ExplodeObject.gameObject)
        {
            // The layer change and the disabled collider stop any further contacts from reaching
            // Explode.
            this.gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
            m_Collider.enabled = false;

            m_RigidBody.fixedAngle = false;

            m_SmokeParticles.gameObject.SetActive(true);

            m_RigidBody.isKinematic = false;
            m_ExplodeObjectRigidBody.isKinematic = false;

            // The hit pause is told whether the player's horse caused the hit.
            GameController.SharedController.TriggerHitPause(gameObject == GameController.SharedController.PlayerHorse.gameObject);

            m_HasExploded = true;

            m_RigidBody.gravityScale = m_DefaultGravityScale;
            m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
            SFXManager.SharedManager.m_ExplosionSound.Play(SFXManager.SharedManager.SFXVolume * 0.5f, GameController.SharedController.CalculateSoundPan(m_Transform.position.x));

            ParticleManager.SharedManager.TriggerEffect(PhysicsObject.s_HitMarkerEffectIndex, m_Transform.position, Color.white, false, 0);

            m_AudioSource.Stop();
        }
    }
}
