/*
 * A Unity 2D component that drives a physics prop's reactions to the player horse, to other props
 * and to the ocean. Awake caches the rigidbody's starting drag, gravity and rotation lock.
 * OnEnable resets those values and registers the object in a shared 64-slot table, and OnDisable
 * removes it and hands back any pooled trail or smoke. Update runs the walkable-object logic,
 * turns disabled colliders back on and detects the first entry into the water. The 2D collision
 * callbacks choose between exploding, slicing, kicking or moving to a "collided" layer, then raise
 * OnCollisionEvent and play the hit effect, popup text and sound. InitClass must run before
 * instances are used, because every layer and effect comparison reads the static indices it fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsObject : MonoBehaviour {
	
    /// <summary>
    /// Raised by OnTriggerEnter2D and OnCollisionEnter2D with this object, the other game object
    /// and the contact or object position.
    /// </summary>
    public delegate void CollisionEvent(PhysicsObject thisObject, GameObject otherObject, Vector2 position);
    public delegate void DetachRequest();
	
    /// <summary>
    /// Picks the splash sound played when the object first lands in water. None matches no case, so
    /// it plays nothing.
    /// </summary>
    public enum SplashSize {
        None,
        Small,
        Medium
    }
	
    /// <summary>
    /// Picks the sound in TriggerCollisionSound for objects that are not monkeys. Max matches no
    /// case there, so an object left at the default Max plays no collision sound.
    /// </summary>
    public enum CollisionType {
        WoodLight,
        WoodSolid,
        WoodHollow,
        Bird,
        Coconut,
        Max
    }
	
    /// <summary>
    /// OnCollisionEnter2D checks m_Explodable first. m_Breakable is only tried when no explosion
    /// was attempted, and kicking only when neither one handled the collision.
    /// </summary>
    public bool m_Breakable = false;
    public bool m_Kickable = false;
    public bool m_Explodable = false;
	
    /// <summary>
    /// When Update turns the collider back on, this also makes the collider ignore both horse
    /// colliders.
    /// </summary>
    public bool m_IgnoreHorseOnEnable = false;

    /// <summary>
    /// Bounds of the random torque that KickObject applies. With both at 0, a kick adds no spin.
    /// </summary>
    public float m_MinKickTorque = 0.0f;
    public float m_MaxKickTorque = 0.0f;
	
    public bool m_IsOceanObject = false;
    public bool m_IsMonkey = false;
    public bool m_IsAnimal = false;
    public bool m_IsBird = false;
	
    /// <summary>
    /// Floaters keep their collider and layer in water. Their gravity scale drops to 0 and their
    /// angular drag to 2.5 instead of 16.5. Reset and ResetForDrop restore the cached gravity
    /// scale.
    /// </summary>
    public bool m_Floater = false;
    /// <summary>
    /// Puts the object on the trigger layer by default; see GetDefaultPhysicsLayer.
    /// </summary>
    public bool m_HorseCollisionOnly = false;

    public bool m_StartCollided = false;
    /// <summary>
    /// Walkable objects start kinematic on the ground layer. Update releases them into physics once
    /// they have moved or been hit.
    /// </summary>
    public bool m_Walkable = false;
	
    /// <summary>
    /// Inert objects have their sparks emitter switched off in OnEnable.
    /// </summary>
    public bool m_IsInert = false;
	
    protected Collider2D m_Collider = null;

    /// <summary>
    /// Added to the renderer bounds' centre y before asking the ocean whether the object has fallen
    /// in.
    /// </summary>
    public float m_WaterCheckOffset = 0.0f;

    public SplashSize m_SplashSize = SplashSize.Small;

    public GameObject m_SparksEmitter = null;
	
    public bool IgnoreExplosions = false;
	
    /// <summary>
    /// While true, any collider disabled by a kick, a layer change or water entry is switched back
    /// on in the next Update.
    /// </summary>
    public bool m_AutoReenableCollider = true;
	
    public float m_BreakVelocityForceScalar = 1.0f;
    public float m_KickVelocityForceScalar = 1.0f;
    public bool m_AllowAimedKick = true;
    public CollisionType m_KickSound = CollisionType.Max;
	
    private float m_DefaultDrag = 0.0f;
    private float m_DefaultAngularDrag = 0.0f;
    private float m_LastHitEffectTime = 0.0f;
    private float m_LastKickTime = 0.0f;
    /// <summary>
    /// Minimum time, in seconds, between two kicks from any of the three kick paths.
    /// </summary>
    private float m_ReKickInterval = 0.25f;
    private bool m_HasBroken = false;
    private bool m_HasHitWater = false;
    private bool m_FixedAngle = false;
    private bool m_HasBeenHit = false;
    private bool m_HasBeenKicked = false;
    private int m_PhysicsLayer = 0;
    private float m_LastSliceTime = 0.0f;
    /// <summary>
    /// Filled by SpriteSlicer2D with the pairs of child pieces, then consumed and cleared by
    /// InitSlicedChildren.
    /// </summary>
    private List<SpriteSlicer2DSliceInfo> m_SliceInfo = new List<SpriteSlicer2DSliceInfo>(2);
    /// <summary>
    /// Set on sliced pieces. Fragments never get a movement trail when kicked.
    /// </summary>
    private bool m_IsFragment = false;
    private float m_LastCollisionSoundTime = 0.0f;
    /// <summary>
    /// Horse jump index recorded at the last kick made while the horse was airborne. KickObject
    /// compares against it.
    /// </summary>
    private int m_LastKickJumpIndex = -1;
	
    /// <summary>
    /// Cached in Awake so that floaters can get their gravity back after water set it to 0.
    /// </summary>
    protected float m_GravityScale = 0.0f;
    /// <summary>
    /// When false, Update skips the water-entry test.
    /// </summary>
    protected bool m_WaterCheckEnabled = true;
	
    /// <summary>
    /// Pose captured in OnEnable for walkable objects. Update measures movement from it.
    /// </summary>
    private Vector3 m_InitialWalkPosition = Vector3.zero;
    private float m_InitialWalkRotation = 0.0f;
	
    private Renderer m_Renderer = null;
    private Transform m_SmokeEffect = null;
	
    private bool m_HasIgnoredHorseCollisions = false;
    /// <summary>
    /// Accumulated time in contact with the horse from OnCollisionStay2D. Once it passes 0.05 s,
    /// horse collisions are ignored.
    /// </summary>
    private float m_HorseCollisionDuration = 0.0f;
	
    /// <summary>
    /// Kicks since the last Reset. After the third, horse collisions are ignored.
    /// </summary>
    private int m_NumKicks = 0;
	
    private Transform m_MovementTrail = null;
    private Transform m_WaterBubbles = null;
	
    /// <summary>
    /// Effect indices and the trail pool hash stay 0 until InitClass fills them.
    /// </summary>
    public static int s_WaterBubbleEffectIndex = 0;
	
    public static int WaterBubbleEffectIndex { get { return s_WaterBubbleEffectIndex; } }
	
    public static int s_HitMarkerEffectIndex = 0;
    protected static int s_HitMarkerEffectIndexPlayer = 0;
    protected static int s_FeathersEffectIndex = 0;
	
    protected static int sm_TrailRendererHash = 0;
    protected static int sm_MonkeySmokeEffectIndex = 0;
    public static int s_BodyLayer = 0;
    public static int s_LegLayer = 0;
    private static int s_OceanLayer = 0;
	
    protected Transform m_Transform = null;
    protected Rigidbody2D m_RigidBody = null;
    protected bool m_Initialized = false;
	
    public Rigidbody2D CachedRigidBody { get { return m_RigidBody; } }
    public float LastCollisionSoundTime { get { return m_LastCollisionSoundTime; } }
    public LevelObjectInstance LevelObject { get; set; }
    public bool HasHitWater { get { return m_HasHitWater; } }
    public bool HasBeenHit { get { return m_HasBeenHit; } }

    /// <summary>
    /// Shared table of enabled objects, with null marking a free slot. GetKickVector scans it for
    /// aim targets.
    /// </summary>
    protected static PhysicsObject[] m_ActivePhysicsObjects = new PhysicsObject[64];
    public CollisionEvent OnCollisionEvent = null;
    public DetachRequest SendDetachRequest = null;
    
    /// <summary>
    /// Unity runs Awake before the first OnEnable. That lets Reset pass its m_Initialized guard on
    /// the first enable. A rigidbody is required, because its properties are read directly.
    /// </summary>
    protected virtual void Awake() {
        m_RigidBody = rigidbody2D;
        m_Collider = collider2D;
        m_Transform = transform;
		
        m_PhysicsLayer = gameObject.layer;
        m_FixedAngle = m_RigidBody.fixedAngle;
        m_DefaultDrag = m_RigidBody.drag;
        m_DefaultAngularDrag = m_RigidBody.angularDrag;
		
        m_GravityScale = m_RigidBody.gravityScale;
		
        m_Initialized = true;
		
        m_Renderer = renderer;
    }
	
    /// <summary>
    /// Stores the object in the first empty slot. Finding the object already in a slot only logs,
    /// and the scan goes on to the next empty slot. When all 64 slots are full it logs a failure,
    /// and the object never becomes an aim target.
    /// </summary>
    private static void RegisterActivePhysicsObject(PhysicsObject newObject) {
        for(int currentIndex = 0; currentIndex < m_ActivePhysicsObjects.Length; currentIndex++) {
            if(m_ActivePhysicsObjects[currentIndex] == newObject) {
                Debug.Log("Physics object already registered!");
            } else if(m_ActivePhysicsObjects[currentIndex] == null) {
                m_ActivePhysicsObjects[currentIndex] = newObject;
                return;
            }
        }
        Debug.Log("Failed to register physics object!");
    }
	
    /// <summary>
    /// Clears only the first slot holding the object, and logs if none does.
    /// </summary>
    private static void UnregisterActivePhysicsObject(PhysicsObject newObject) 
    {
        for(int currentIndex = 0; currentIndex < m_ActivePhysicsObjects.Length; ++currentIndex) 
        {
            if(m_ActivePhysicsObjects[currentIndex] == newObject)
            {
                m_ActivePhysicsObjects[currentIndex] = null;
                return;
            }
        }
        Debug.Log("Failed to find physics object in active object list!");
    }
	
    /// <summary>
    /// Returns true and writes a unit aim direction when a target lies ahead, meaning it has a
    /// greater x. The monkey ship wins if it is active and ahead. Otherwise the nearest registered
    /// object ahead is chosen by squared distance. Upward lift is added before normalizing. For a
    /// target 50 units ahead and 10 below, yScalar = clamp01(50 × 0.01) = 0.5, so y = -10 + 1.5 and
    /// the vector (50, -8.5) is normalized. Targets 100 or more units ahead get the full lift of 3.
    /// Returns false with kickVector untouched when nothing is ahead.
    /// </summary>
    private bool GetKickVector(ref Vector3 kickVector) 
    {
        Vector3 currentPos = m_Transform.position;
        Vector3 targetPos = Vector3.zero;
        float closestDistance = float.MaxValue;
        bool foundTarget = false;
		
        if(GameController.SharedController.m_MonkeyShip.gameObject.activeSelf)
        {
            Vector3 monkeyShipPos = GameController.SharedController.m_MonkeyShip.CachedTransform.position;
            // The ship is chosen only when it is ahead of this object.
            if(monkeyShipPos.x > currentPos.x) {
                targetPos = monkeyShipPos;
                foundTarget = true;
            }
        }
		
        if(!foundTarget)
        {
            for(int currentIndex = 0; currentIndex < m_ActivePhysicsObjects.Length; currentIndex++) 
            {
                if(m_ActivePhysicsObjects[currentIndex] != null) {
                    if(m_ActivePhysicsObjects[currentIndex] != this) 
                    {
                        Vector3 objectPosition = m_ActivePhysicsObjects[currentIndex].m_Transform.position;
                        if(objectPosition.x > m_Transform.position.x) 
                        {
                            float objectDistance = Vector3.SqrMagnitude(objectPosition - currentPos);
                            if(objectDistance < closestDistance) 
                            {
                                closestDistance = objectDistance;
                                targetPos = objectPosition;
                                foundTarget = true;
                            }
                        }
                    }
                }
            }
        }
		
        if(foundTarget)
        {
            // The lift grows with horizontal distance and is capped at 3 units for distances of
            // 100 and above.
            float yScalar = Mathf.Clamp01((targetPos.x -  currentPos.x) * 0.01f);
            kickVector = targetPos - currentPos;
            kickVector.y += yScalar * 3.0f;
			
            kickVector.Normalize();
        }
		
        return foundTarget;
    }
	
    /// <summary>
    /// Static setup, to run once before any instance collides or enables. It resolves the horse and
    /// ocean layers by name, and looks up particle effects by the hash codes of their names. The
    /// trail hash is used as the object-pool key in KickObject and OnDisable.
    /// </summary>
    public static void InitClass() {
        s_BodyLayer = LayerMask.NameToLayer("Horse Body");
        s_LegLayer = LayerMask.NameToLayer("Horse Leg");
        s_OceanLayer = LayerMask.NameToLayer("Ocean");
        string monkeySmokeName = "MonkeySmoke";
        sm_MonkeySmokeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(monkeySmokeName.GetHashCode());
        string waterBubblesName = "Water Bubbles";
        s_WaterBubbleEffectIndex = ParticleManager.SharedManager.GetEffectIndex(waterBubblesName.GetHashCode());
        string hitMarkerName = "Hit Marker";
        s_HitMarkerEffectIndex = ParticleManager.SharedManager.GetEffectIndex(hitMarkerName.GetHashCode());
        string hitMarkerPlayerName = "Hit Marker Player";
        s_HitMarkerEffectIndexPlayer = ParticleManager.SharedManager.GetEffectIndex(hitMarkerPlayerName.GetHashCode());
        string feathersName = "Feathers";
        s_FeathersEffectIndex = ParticleManager.SharedManager.GetEffectIndex(feathersName.GetHashCode());
		
        string trailName = "MovementTrail";
        sm_TrailRendererHash = trailName.GetHashCode();
    }
	
    /// <summary>
    /// Reset must come before registration, so that the default layer is set before the object can
    /// be picked as a target. Walkable objects then freeze as kinematic and record their start
    /// pose.
    /// </summary>
    protected virtual void OnEnable() {
        Reset();
		
        RegisterActivePhysicsObject(this);
		
        if(m_SparksEmitter) {
            m_SparksEmitter.gameObject.SetActive(!m_IsInert);
        }
		
        //Disable physics if this is a walkable object, to avoid bugs
        if(m_Walkable) {
            m_RigidBody.isKinematic = true;
            m_InitialWalkPosition = m_Transform.position;
            m_InitialWalkRotation = m_Transform.eulerAngles.z;
        }
    }
	
    /// <summary>
    /// Layer priority is: walkable gives ground, then horse-only gives trigger, then start-collided
    /// gives collided. Otherwise, when a GameController exists, it is the ocean or physics layer,
    /// and only without one does it fall back to the layer read in Awake.
    /// </summary>
    protected virtual int GetDefaultPhysicsLayer()
    {
        if(m_Walkable)
        {
            if(GameController.SharedController) {
                return GameController.s_GroundLayer;
            } else {
                return LayerMask.NameToLayer("Ground");
            }
        }
        if(m_HorseCollisionOnly) {
            return GameController.s_TriggerLayer;
        }
        if(m_StartCollided) {
            return GameController.s_PhysicsObjectCollidedLayer;
        }
		
        if(GameController.SharedController != null)
        {
            return m_IsOceanObject ? GameController.s_OceanObjectLayer : GameController.s_PhysicsObjectLayer;
        }
		
        return m_PhysicsLayer;
    }
	
    /// <summary>
    /// Restores the per-life state and the physics defaults. It only runs once Awake has cached the
    /// rigidbody and collider. Velocity and spin are zeroed, and the layer returns to its default.
    /// The monkey splash size is set even when the guard fails.
    /// </summary>
    public void Reset() {
        if(m_Collider && m_RigidBody && m_Initialized) 
        {
            m_HasBroken = false;
            m_HasBeenHit = false;
            m_HasBeenKicked = false;
            m_HasIgnoredHorseCollisions = false;
            m_HorseCollisionDuration = 0.0f;
            m_NumKicks = 0;
			
            m_Collider.enabled = true;
            m_RigidBody.drag = m_DefaultDrag;
            m_RigidBody.angularDrag = m_DefaultAngularDrag;
            m_RigidBody.velocity = Vector2.zero;
            m_RigidBody.angularVelocity = 0;
			
            gameObject.layer = GetDefaultPhysicsLayer();
			
            m_HasHitWater = false;
            m_RigidBody.fixedAngle = m_FixedAngle;

            if(m_Floater)
            {
                m_RigidBody.gravityScale = m_GravityScale;
            }
        }
		
        if(m_IsMonkey) {
            m_SplashSize = SplashSize.Medium;
        }
    }
	
    private void OnJointBreak(float breakForce) {
        Debug.Log("A joint has just been broken!, force: " + breakForce);
    }

    /// <summary>
    /// Undoes only the water drag and floater gravity. Velocity, layer and the hit, kick and water
    /// flags are left as they are.
    /// </summary>
    public void ResetForDrop()
    {
        if(m_RigidBody) {
            m_RigidBody.drag = m_DefaultDrag;
            m_RigidBody.angularDrag = m_DefaultAngularDrag;
			
            if(m_Floater) {
                m_RigidBody.gravityScale = m_GravityScale;
            }
        }
    }
	
    /// <summary>
    /// Returns the pooled trail by its hash and has ParticleManager destroy the smoke emitter.
    /// Clearing the references keeps the next life from moving or returning them twice.
    /// </summary>
    protected virtual void OnDisable() {
        UnregisterActivePhysicsObject(this);

        if(m_WaterBubbles) {
            m_WaterBubbles = null;
        }
		
        if(m_MovementTrail) {
            ObjectPool.sm_ObjectPool.ReturnPooledObject(sm_TrailRendererHash, m_MovementTrail);
            m_MovementTrail = null;
        }
        if(m_SmokeEffect) {
            ParticleManager.SharedManager.DestroyManualEmitter(m_SmokeEffect.gameObject, sm_MonkeySmokeEffectIndex);
            m_SmokeEffect = null;
        }
    }
	
    private void OnDestroy() {
        if(m_WaterBubbles) {
            m_WaterBubbles = null;
        }
    }
	
    /// <summary>
    /// Throttled to one effect per 0.3 s. The timestamp is updated even when the effect is skipped,
    /// so calls closer than 0.3 s keep suppressing it. For example, calls at 1.0, 1.2 and 1.4 s
    /// show only the first effect.
    /// </summary>
    private void TriggerHitEffect(Vector2 position, bool isPlayer) {
        float currentTime = Time.time;
        if(currentTime - m_LastHitEffectTime > 0.3f) {
            ParticleManager.SharedManager.TriggerEffect(isPlayer ? 
                                                        s_HitMarkerEffectIndexPlayer : 
                                                        s_HitMarkerEffectIndex, position, Color.white, false);
        }
		
        m_LastHitEffectTime = Time.time;
    }
	
    /// <summary>
    /// Runs once per frame and performs four steps in order: the walkable release logic,
    /// re-enabling the collider, detecting the first water entry, and moving the trail, smoke and
    /// bubbles to follow the object.
    /// </summary>
    protected virtual void Update() {
        if(m_Walkable) {
            if(GameController.SharedController && 
                GameController.SharedController.PlayerHorse) {

                // Counts as moved when tilted more than 10 degrees from the start or displaced
                // more than √2 ≈ 1.41 units, since the comparison uses squared distance.
                float currentRotationAmount = Mathf.DeltaAngle(m_Transform.localEulerAngles.z, m_InitialWalkRotation);
                float currentPositionDifference = (m_Transform.position - m_InitialWalkPosition).sqrMagnitude;
                float horseDistance = (GameController.SharedController.PlayerHorse.transform.position - m_Transform.position).sqrMagnitude;
                if(!m_HasBeenHit) {
                    bool hasMoved = Mathf.Abs(currentRotationAmount) > 10.0f ||
                                currentPositionDifference > 2.0f;
				
                    // A squared distance under 50 means the horse is within about 7.07 units.
                    if(horseDistance < 50) {
                        if(!hasMoved && gameObject.layer == GameController.s_GroundLayer) {//if we are colloding with horse and haven't moved yet, and still on the tilemap, don't start measuring for movement yet;
                            //unless we are colliding from the bottom.
                            //that can be asserted if we are below the horse 
                            bool isBelowHorse = m_Renderer.bounds.max.y <                                                GameController.SharedController.PlayerHorse.BodyJellySprite.renderer.bounds.min.y;
                            // A horse standing on the object must not push it through the ground,
                            // so it stays kinematic while below the horse.
                            if(isBelowHorse) {
                                m_RigidBody.isKinematic = true;
                            } else {
                                m_RigidBody.isKinematic = false;
                            }
                        } else {
                            // Leaving the ground layer for the collided layer takes the object out
                            // of the tilemap. The collider is disabled here and re-enabled by the
                            // step below.
                            m_RigidBody.isKinematic = false;
                            if(gameObject.layer == GameController.s_GroundLayer) {
                                gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
                                m_Collider.enabled = false;
                            }
                        }
                    } else {
                        m_RigidBody.isKinematic = false;
                        if(hasMoved && gameObject.layer == GameController.s_GroundLayer) {//if we left the tilemap and have moved, enable physics, pop from tilemap.
                            gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
                            m_Collider.enabled = false;
                        }
                    }
                } else {
                    m_RigidBody.isKinematic = false;
                    if(gameObject.layer == GameController.s_GroundLayer) {//if we are no longer touching the tilemap, enable physics, pop from tilemap.
                        gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
                        m_Collider.enabled = false;
                    }
                }
            } else {
                //if the game is over (or hasn't started yet), disable kinematics, where it is affected by physics, stuff will roll down.
                m_RigidBody.isKinematic = false;
            }
        }

        // Every path that disables the collider relies on this step to turn it back on one frame
        // later, after the new layer is in place.
        if(m_Collider && !m_Collider.enabled && m_AutoReenableCollider) {
            m_Collider.enabled = true;
            if(m_IgnoreHorseOnEnable) {
                Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.PolyCollider, true);
                Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.CircleCollider, true);
            }
        }
		
        if(m_SmokeEffect) {
            m_SmokeEffect.position = m_Transform.position;
        }
		
        // The water test stops after the first hit. From then on only the bubbles follow the
        // object.
        if(m_WaterCheckEnabled && !m_HasHitWater) {
            if(OceanScript.Instance) {
                if(OceanScript.Instance.HasObjectFallenInWater(m_Renderer.bounds.center.y + m_WaterCheckOffset)) {
                    // Heavy drag and halved velocity make the object sink slowly instead of
                    // bouncing.
                    m_RigidBody.drag = 16.5f;
                    if(!m_Floater) {
                        m_RigidBody.angularDrag = 16.5f;
                    } else {
                        m_RigidBody.angularDrag = 2.5f;
                    }

                    m_RigidBody.velocity *= 0.5f;
                    m_RigidBody.angularVelocity *= 0.5f;
				
                    //adding force to the ocean bounces the object off the water.
                    Vector3 currentPos = m_Transform.position;
                    
                    if(m_SparksEmitter) {
                        m_SparksEmitter.gameObject.SetActive(false);
                    }
                    m_HasHitWater = true;
                    if(m_SmokeEffect) {
                        m_SmokeEffect.GetComponent<ParticleSystem>().Stop();
                    }
                    // Non-floaters move to the water layer so they stop colliding as ordinary
                    // props. Floaters keep their layer and collider.
                    if(!m_Floater)
                    {
                        gameObject.layer = GameController.s_PhysicsObjectWaterLayer;
                        m_Collider.enabled = false;
                    }

                    // Bubbles, splash sounds and the wave force below are limited to cases where
                    // the object is on screen and visible.
                    bool isOnScreen = GameController.SharedController != null && 
                                        GameController.SharedController.ShouldTriggerParticleEffect(currentPos.x) &&
                                            m_Renderer && m_Renderer.enabled;
                    if(s_WaterBubbleEffectIndex >= 0 && isOnScreen && !m_Floater) {
                        m_WaterBubbles = ParticleManager.SharedManager.TriggerEffect(s_WaterBubbleEffectIndex, 
                                                                              currentPos,
                                                                              Color.white);
                    }
				
                    if(m_Floater)
                    {
                        m_RigidBody.gravityScale = 0.0f;
                    }
                    // Velocity was halved just above, so a splash needs a halved speed over 1.
                    // That means an entry speed over 2 units per second.
                    if(m_RigidBody.velocity.sqrMagnitude > 1.0f)		
                    {
                        if(GameController.SharedController && 
                            GameController.SharedController.ShouldTriggerParticleEffect(currentPos.x)) {
                            float pan = GameController.SharedController.CalculateSoundPan(currentPos.x);
                            switch(m_SplashSize) {
                                case SplashSize.Small:{
                                    SFXManager.SharedManager.m_SplashSmall.Play(
                                        SFXManager.SharedManager.SFXVolume, pan);
                                } break;
                                case SplashSize.Medium:{
                                    SFXManager.SharedManager.m_SplashMedium.Play(
                                        SFXManager.SharedManager.SFXVolume, pan);
                                } break;
                            }
                        }
						
                        if(m_Renderer && m_Renderer.enabled) {
                            // Pushes the ocean surface at this x. The arguments are passed through
                            // to OceanScript as they stand.
                            OceanScript.Instance.AddForce(m_Transform.position.x, -0.5f, 0.5f, isOnScreen);
                        }
                    }
                }
            }
        } else {
            if(m_WaterBubbles) {
                m_WaterBubbles.position = m_Transform.position;
            }
        }
		
        // The trail stops following once the object is in water, leaving it where the object
        // entered.
        if(m_MovementTrail) {
            if(!m_HasHitWater) {
                m_MovementTrail.position = m_Transform.position;
            }
        }
    }
	
    /// <summary>
    /// Trigger contacts with the horse's leg or body layers count as horse hits. A dead horse is
    /// treated like another collided object, so it raises the event but never kicks.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision) {
		
        bool isColliding = collision.gameObject.layer == s_LegLayer || collision.gameObject.layer == s_BodyLayer;
        bool hitOtherObject = collision.gameObject.layer == GameController.s_PhysicsObjectCollidedLayer ||
                              collision.gameObject.layer == GameController.s_OceanObjectCollidedLayer;
        if(isColliding &&
            GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead) {
            isColliding = false;
            hitOtherObject = true;
        }
		
        if(m_Kickable && !m_HasHitWater) {
            if(isColliding) {
                // The object is detached from its level parent before the kick, so it can fly
                // freely.
                InitManualCleanup();
                if(Time.time - m_LastKickTime > m_ReKickInterval) {
                    KickObject();
					
                    TriggerHitEffect(m_Transform.position, true);
                }
            } 
        }

        if(isColliding || hitOtherObject)
        {
            if(OnCollisionEvent != null) {
                OnCollisionEvent(this, collision.gameObject, m_Transform.position);
            }
        }
    }
	
    /// <summary>
    /// Only contacts with rigidbodies matter. Walkable objects that are still kinematic ignore
    /// contacts entirely.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision) {
        Rigidbody2D collisionRigidBody = collision.rigidbody;
        if(collisionRigidBody != null) {
            if(m_Walkable && m_RigidBody.isKinematic) {
                return;
            }
            bool isHorseCollision = collision.gameObject.layer == s_LegLayer ||
                                    collision.gameObject.layer == s_BodyLayer;
            if(isHorseCollision && !m_Walkable) {
                // Each call adds one fixed step. At 0.02 s per step, the third call reaches 0.06 s
                // and passes the 0.05 s limit, after which the horse passes through.
                m_HorseCollisionDuration += Time.fixedDeltaTime;
                if(!m_HasIgnoredHorseCollisions && m_HorseCollisionDuration > 0.05f)
                {
                    IgnoreHorseCollisions();
                }
            }
			
            if(m_Kickable && !m_HasHitWater) {
                if(isHorseCollision && 
                    GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead) {
                    isHorseCollision = false;
                }
                // Also kicks on sustained contact, so slow pushes still launch the object once the
                // re-kick interval has passed.
                if(isHorseCollision && Time.time - m_LastKickTime > m_ReKickInterval) {
                    KickObject();
					
                    TriggerHitEffect(collision.contacts[0].point, true);
                }
            }
        }
    }
	
    /// <summary>
    /// Runs once per level object. It unparents the transform and flags the level object for manual
    /// cleanup, so the object survives on its own.
    /// </summary>
    private void InitManualCleanup() {
        if(LevelObject != null && !LevelObject.m_ManualCleanup) {
            m_Transform.parent = null;
            LevelObject.m_ManualCleanup = true;
        }
    }
	
    /// <summary>
    /// Handles the first contact with a rigidbody. The steps run in order: explode, else slice,
    /// else kick or change layer; then raise the event, show the hit effect and popup, play the
    /// sound, and finally perform the kick.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision) {
        Rigidbody2D collisionRigidBody = collision.rigidbody;
        if(collisionRigidBody != null) {
            if(m_Walkable && m_RigidBody.isKinematic) {
                return;
            }
            bool performKick = false;
            
            InitManualCleanup();
            bool triggerHitEffect = false;
            bool isHorseCollision = collision.gameObject.layer == s_LegLayer ||
                                    collision.gameObject.layer == s_BodyLayer;
            bool hitOtherObject = collision.gameObject.layer == GameController.s_PhysicsObjectCollidedLayer ||
                                  collision.gameObject.layer == GameController.s_OceanObjectCollidedLayer;
            // A dead horse counts as an ordinary collided object, and its hit effect is forced on.
            if(isHorseCollision && 
                GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead) {
                isHorseCollision = false;
                hitOtherObject = true;
                triggerHitEffect = true;
            }
			
            bool handledCollision = false;
            bool attemptedExplosion = false;
            // The push direction for the fragments is the other body's normalized velocity. If the
            // explosion yields no pieces, handledCollision stays false. Breaking is still skipped
            // because an explosion was attempted, so control falls through to kick or layer
            // handling.
            if(m_Explodable && !m_HasHitWater && !m_HasBroken)
            {
                if(isHorseCollision || hitOtherObject)
                {
                    attemptedExplosion = true;
                    Vector2 collisionVector = collisionRigidBody.velocity;
                    collisionVector.Normalize();
                    SpriteSlicer2D.ExplodeSprite(gameObject, 20, m_BreakVelocityForceScalar, false, 
                                    ref m_SliceInfo);
	
                    if(m_SliceInfo.Count > 0) {
                        m_HasBroken = true;
                        triggerHitEffect = true;
                        if(isHorseCollision){		
                            GameController.SharedController.TriggerHitPause(true);
                        }
                        GameController.SharedController.PlayerHorse.OnObjectBroken();
                        InitSlicedChildren(collision.contacts[0].point, collisionVector, false);
                        // The intact object is deactivated, which runs OnDisable. The fragments
                        // take its place.
                        gameObject.SetActive(false);
                        handledCollision = true;
                    }
                }
            }
			
            if(!attemptedExplosion && m_Breakable && !m_HasHitWater && !m_HasBroken)
            {
                if(isHorseCollision || hitOtherObject)
                {
                    // A horse always breaks it. Otherwise the squared relative speed times the
                    // other body's mass must exceed 5. With mass 1, a speed of 2.5 gives 6.25 and
                    // breaks; a speed of 2 gives 4 and does not.
                    if(isHorseCollision || (collision.relativeVelocity.sqrMagnitude * 
                        collisionRigidBody.mass > 5.0f))
                    {
                        // Fragments get m_LastSliceTime set when they are created, so they cannot
                        // be cut again within 0.5 s.
                        if(Time.time - m_LastSliceTime > 0.5f) 
                        {
                            Vector2 collisionVector = collision.relativeVelocity;
                            collisionVector.Normalize();
						
                            // Cuts along a 10-unit line centred on the contact point, running
                            // along the relative velocity.
                            SpriteSlicer2D.SliceSprite(collision.contacts[0].point - 
                                                       collisionVector * 5.0f, 
                                                       collision.contacts[0].point + 
                                                       collisionVector * 5.0f, 
                                                       gameObject, false, 2, ref m_SliceInfo);
						
                            if(m_SliceInfo.Count > 0) {

                                triggerHitEffect = true;
                                
                                if(isHorseCollision){		
                                    GameController.SharedController.TriggerHitPause(true);
                                }
                                
                                // Sliced pieces get no push and keep an enabled PhysicsObject.
                                // Exploded pieces get theirs disabled.
                                InitSlicedChildren(collision.contacts[0].point, Vector2.zero, true);
                                gameObject.SetActive(false);
                                m_HasBroken = true;

                                handledCollision = true;
							
                                GameController.SharedController.PlayerHorse.OnObjectBroken();
                            }
                        }
                    }
                }
            } 
			
            if(!handledCollision)
            {		
                // The kick itself is deferred to the end of the method, so the sound check below
                // still sees the pre-kick collider state.
                if(m_Kickable && !m_HasHitWater && isHorseCollision) {
                    if(Time.time - m_LastKickTime > m_ReKickInterval) {
                        performKick = true;
                        //we need to set this because if the player is going really slow, this might
                        //get called even if OnTriggerEnter doesn't
                        triggerHitEffect = true;
                    }
                } else if(!m_Kickable && !m_Breakable && isHorseCollision) {		
                    gameObject.layer = m_IsOceanObject ? 
                                        GameController.s_OceanObjectCollidedLayer : 
                                            GameController.s_PhysicsObjectCollidedLayer;
                    m_Collider.enabled = false;
                } else if(hitOtherObject) {		
                    // The hit effect fires only when the layer actually changes, so repeated
                    // contacts after the first stay quiet.
                    int newLayer = m_IsOceanObject ? GameController.s_OceanObjectCollidedLayer : 
                                                     GameController.s_PhysicsObjectCollidedLayer;
                    if(newLayer != gameObject.layer) {
                        triggerHitEffect = true;
                        gameObject.layer = newLayer;
                        m_Collider.enabled = false;
                    }
                }
            }
			
            if(isHorseCollision || hitOtherObject) {
                if(OnCollisionEvent != null) {
                    // Reports whichever of the contact's two colliders is not this object.
                    OnCollisionEvent(this, 
                                     collision.contacts[0].collider.gameObject == gameObject ? 
                                        collision.contacts[0].otherCollider.gameObject : 
                                            collision.contacts[0].collider.gameObject, 
                                     collision.contacts[0].point);
                }
            }
			
            // No hit effect, popup or monkey scoring once the object is in water.
            if(m_HasHitWater) {
                triggerHitEffect = false;
            }
			
            if(triggerHitEffect) {
                TriggerHitEffect(collision.contacts[0].point, isHorseCollision);
				
                // Monkeys and birds score only their first hit per Reset. The popup depends on
                // what struck them: another monkey, a bird, or an object that had been kicked.
                if(m_IsMonkey || m_IsBird) {
                    if(!m_HasBeenHit) {
                        PhysicsObject otherObject = collision.gameObject.GetComponent<PhysicsObject>();
                        if(otherObject) {
                            if(m_IsMonkey && otherObject.m_IsMonkey) {
                                PopupTextManager.sm_PopupTextManager.SpawnText("COMBO TAKEDOWN!");
                            } else if(otherObject.m_IsBird) {
                                PopupTextManager.sm_PopupTextManager.SpawnText("SEAGULL SMASH!");
                            } else if(otherObject.m_HasBeenKicked) {
                                PopupTextManager.sm_PopupTextManager.SpawnText("NICE SHOT!", false);
                            }
                        }
                        GameController.SharedController.OnMonkeyHit();
                        m_HasBeenHit = true;
                    }
                }
            }
			
            // Sound plays on any hit effect or when either body is on a collided layer, with at
            // most one sound per 0.5 s. A disabled collider, meaning the layer was just switched
            // here, uses a fixed force of 1. Otherwise the force is the relative velocity along
            // the contact normal times this object's mass.
            if(triggerHitEffect ||
                gameObject.layer == GameController.s_PhysicsObjectCollidedLayer ||
                gameObject.layer == GameController.s_OceanObjectCollidedLayer ||
                collision.gameObject.layer == GameController.s_PhysicsObjectCollidedLayer ||
                collision.gameObject.layer == GameController.s_OceanObjectCollidedLayer) 
            {
                if(!m_HasHitWater && Time.time - m_LastCollisionSoundTime > 0.5f) {
                    float collisionForce = !m_Collider.enabled ? 1.0f : Mathf.Abs(Vector3.Dot(collision.contacts[0].normal, 
                                            collision.relativeVelocity) * m_RigidBody.mass);
                    TriggerCollisionSound(collisionForce);
                }
            }
			
            if(performKick) {
                KickObject();
                // A monkey kicked by a horse with the rocket power-up also trails smoke.
                if(m_IsMonkey && isHorseCollision && 
                    GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Rocket) {
                    SpawnSmokeTrail();
                }
            }
        }
    }
	
    /// <summary>
    /// Creates at most one smoke emitter. Update moves it, water stops its particles, and OnDisable
    /// destroys it.
    /// </summary>
    public void SpawnSmokeTrail() {
        if(m_SmokeEffect == null) {
            m_SmokeEffect = ParticleManager.SharedManager.TriggerEffect(sm_MonkeySmokeEffectIndex, 
                                                                        m_Transform.position, 
                                                                        Color.white, true);
        }
    }
	
    /// <summary>
    /// Aims at a target when allowed and found. Otherwise it uses the current velocity direction,
    /// which is zero when the object is at rest, so then only torque applies. Forcing y to be
    /// non-negative keeps every kick level or upward. Zeroing velocity first means the impulse
    /// alone sets the new motion, with a magnitude of m_KickVelocityForceScalar.
    /// </summary>
    private void KickObject() {
        Vector3 kickVector = Vector3.zero;
        if(!m_AllowAimedKick || !GetKickVector(ref kickVector)) {
            kickVector = m_RigidBody.velocity.normalized;
        }
        kickVector.y = Math.Abs(kickVector.y);
        m_RigidBody.velocity = Vector2.zero;
        m_RigidBody.AddForce(kickVector * m_KickVelocityForceScalar, ForceMode2D.Impulse);
        m_RigidBody.AddTorque(UnityEngine.Random.Range(m_MinKickTorque, m_MaxKickTorque));
		
        // Moving to the collided layer with the collider off, until Update re-enables it, lets the
        // object leave the horse without being hit again at once.
        gameObject.layer = m_IsOceanObject ? GameController.s_OceanObjectCollidedLayer : 
                                             GameController.s_PhysicsObjectCollidedLayer;
        m_Collider.enabled = false;
        m_LastKickTime = Time.time;
		
        GameController.SharedController.TriggerHitPause(true);
        Horse.ControlState horseControlState = GameController.SharedController.PlayerHorse.CurrentControlState;
        // Two kicks in the same airborne jump show "KEEPY-UPPY!". The jump index is only recorded
        // while the horse is jumping, double jumping or falling.
        if( horseControlState == Horse.ControlState.Jumping || 
            horseControlState == Horse.ControlState.DoubleJumping || 
            horseControlState == Horse.ControlState.Falling ) {
            int jumpIndex = GameController.SharedController.PlayerHorse.JumpIndex;
            if(jumpIndex == m_LastKickJumpIndex) {
                PopupTextManager.sm_PopupTextManager.SpawnText("KEEPY-UPPY!", false);
            }
            m_LastKickJumpIndex = jumpIndex;
        }
		
        m_HasBeenKicked = true;
		
        m_NumKicks++;
		
        // The third kick since Reset makes the horse pass through the object.
        if(!m_HasIgnoredHorseCollisions && m_NumKicks > 2) {
            IgnoreHorseCollisions();
        }
		
        // Takes one trail from the pool per life. It is unparented so it can be left behind in
        // water, and drawn at sorting order -1000 on the object's sorting layer.
        if(!m_MovementTrail && !m_IsFragment) {
            m_MovementTrail = ObjectPool.sm_ObjectPool.GetFreeObject(sm_TrailRendererHash);
            if(m_MovementTrail) {
                m_MovementTrail.parent = null;
                m_MovementTrail.renderer.sortingLayerID = m_Renderer.sortingLayerID;
                m_MovementTrail.renderer.sortingOrder = -1000;
                m_MovementTrail.position = m_Transform.position;
                m_MovementTrail.gameObject.SetActive(true);
            }
        }
    }
	
    /// <summary>
    /// Disables contact with both horse colliders and sets the flag so neither caller repeats it.
    /// </summary>
    private void IgnoreHorseCollisions() {
        Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.PolyCollider);
        Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.CircleCollider);
		
        m_HasIgnoredHorseCollisions = true;
    }
	
    /// <summary>
    /// Volume is (force - 0.015) / 0.1, clamped to 0..1, then scaled by 1.25, and it must exceed
    /// 0.2 to play. A force of 0.05 gives 0.4375 and plays; a force of 0.03 gives 0.1875 and stays
    /// silent. Monkeys pick the long hit sound 25% of the time. The timestamp only advances when a
    /// sound actually played.
    /// </summary>
    public void TriggerCollisionSound(float collisionForce) {
        float pan = GameController.SharedController.CalculateSoundPan(m_Transform.position.x);
        float threshold = 0.2f;
        float currentVolume = (collisionForce - (0.015f)) / 0.1f;
        currentVolume = Mathf.Clamp01(currentVolume);
        currentVolume *= 1.25f;
		
        AudioSourceInfo playedSoundInfo = null;
        if(currentVolume > threshold) {
            if(m_IsMonkey) {
                if(UnityEngine.Random.Range(0.0f, 1.0f) >= 0.75f) {
                    playedSoundInfo = SFXManager.SharedManager.m_MonkeyHitLong.Play(
                        SFXManager.SharedManager.SFXVolume * currentVolume, pan); 
                } else {
                    playedSoundInfo = SFXManager.SharedManager.m_MonkeyHitShort.Play(
                        SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                }
            } else {
                switch(m_KickSound) {
                    case CollisionType.Bird: {
                        playedSoundInfo = SFXManager.SharedManager.m_BirdCollisionSound.Play(
                            SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                    } break;
                    case CollisionType.Coconut: {
                        playedSoundInfo = SFXManager.SharedManager.m_CoconutCollisionSound.Play(
                            SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                    } break;
                    case CollisionType.WoodLight: {
                        playedSoundInfo = SFXManager.SharedManager.m_WoodACollisionSound.Play(
                            SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                    } break;
                    case CollisionType.WoodSolid: {
                        playedSoundInfo = SFXManager.SharedManager.m_WoodBCollisionSound.Play(
                            SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                    } break;
                    case CollisionType.WoodHollow: {
                        playedSoundInfo = SFXManager.SharedManager.m_WoodCCollisionSound.Play(
                            SFXManager.SharedManager.SFXVolume * currentVolume, pan);
                    } break;
                }
            }
        }
		
        if(playedSoundInfo != null) {
            m_LastCollisionSoundTime = Time.time;
        }
    }

    /// <summary>
    /// Empty virtual with the CollisionEvent signature, so an override can be assigned to
    /// OnCollisionEvent.
    /// </summary>
    public virtual void HandleCollisionEvent(PhysicsObject physicsObject, GameObject otherObject, Vector2 position) {}
	
    /// <summary>
    /// Each slice info holds two pieces. Both go to the collided layer, get the same push at the
    /// contact point, inherit m_Breakable, and get their sound set to WoodLight and their fragment
    /// flag set. The pieces are unparented and orphaned from the pool under "Sliced Sprite". Every
    /// piece must carry a PhysicsObject, since its fields are written directly.
    /// </summary>
    private void InitSlicedChildren(Vector2 collisionPoint, Vector2 velocityVector, bool addPhysicsComponent) 
    {
        for(int infoIndex = 0; infoIndex < m_SliceInfo.Count; ++infoIndex) 
        {
            SpriteSlicer2DSliceInfo currentSliceInfo = m_SliceInfo[infoIndex];
            currentSliceInfo.ChildObject0.layer = m_IsOceanObject ? GameController.s_OceanObjectCollidedLayer : 
                                                                    GameController.s_PhysicsObjectCollidedLayer;
            currentSliceInfo.ChildObject0.rigidbody2D.AddForceAtPosition(velocityVector * m_BreakVelocityForceScalar, collisionPoint);
			
            PhysicsObject object0 = currentSliceInfo.ChildObject0.GetComponent<PhysicsObject>();
            object0.enabled = addPhysicsComponent;
            object0.m_KickSound = CollisionType.WoodLight;
            object0.m_IsFragment = true;
            object0.m_Breakable = m_Breakable;
            object0.m_LastSliceTime = Time.time;

            currentSliceInfo.ChildObject1.layer = m_IsOceanObject ? GameController.s_OceanObjectCollidedLayer : 
                                                                    GameController.s_PhysicsObjectCollidedLayer;
            currentSliceInfo.ChildObject1.rigidbody2D.AddForceAtPosition(velocityVector * m_BreakVelocityForceScalar, collisionPoint);
			
            PhysicsObject object1 = currentSliceInfo.ChildObject1.GetComponent<PhysicsObject>();
            object1.enabled = addPhysicsComponent;
            object1.m_KickSound = CollisionType.WoodLight;
            object1.m_LastSliceTime = Time.time;
            object1.m_IsFragment = true;
            object1.m_Breakable = m_Breakable;
			
            Transform sliceTransform0 = currentSliceInfo.ChildObject0.transform;
            Transform sliceTransform1 = currentSliceInfo.ChildObject1.transform;
			
            sliceTransform0.parent = null;
            sliceTransform1.parent = null;
			
            ObjectPool.sm_ObjectPool.OrphanPooledObject("Sliced Sprite", sliceTransform0, sliceTransform0);
            ObjectPool.sm_ObjectPool.OrphanPooledObject("Sliced Sprite", sliceTransform1, sliceTransform1);
		
        }
        // Clearing the list ensures the next explode or slice call starts with no stale pieces.
        m_SliceInfo.Clear();
    }
}
