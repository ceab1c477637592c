/// <summary>
/// Drives a monkey that sits upright on a dinghy, optionally holding a bomb on a distance joint,
/// until something knocks it over. Awake records where the dinghy and bomb sit relative to the
/// monkey and the rest angles of the legs, and OnEnable uses these to put everything back for
/// reuse. Each frame Update throws the bomb once the player comes within m_BombThrowDistance, and
/// ReleaseBomb animates the throwing leg. The first collision, or the bomb exploding before it is
/// thrown, calls TriggerMonkeyFall, which frees the body, the dinghy and the bomb, sets the head to
/// Gasping and starts the UpdateLegFlap coroutine. m_HasFallen and m_HasThrownBomb gate these
/// one-shot paths until the next OnEnable.
/// </summary>
public class DinghyMonkey : PhysicsObject {
    // Public config settings.
    public Dinghy m_Dinghy;
    public MonkeyHead m_MonkeyHead;
    public UnityEngine.GameObject m_Tail;
    public UnityEngine.GameObject m_Foot;
    public UnityEngine.GameObject m_Mouth;
    public UnityEngine.GameObject m_Drink;
    public Oscillator m_LegOscillator;
    public System.Collections.Generic.List<UnityEngine.Transform> m_Legs;
    public ExplodeScript m_ExplodingObject;
    public float m_MinExplosionForce;
    public float m_MaxExplosionForce;
    public float m_MinExplosionTorque;
    public float m_MaxExplosionTorque;
    public bool m_IsChilling;
    public UnityEngine.Vector2 m_ThrowForce;
    public float m_BombThrowDistance;
    public UnityEngine.GameObject m_FallingLimbs;
    public UnityEngine.GameObject m_StandardLimbs;

    // Private component references.
    private UnityEngine.DistanceJoint2D m_ExplodingObjectJoint;
    private UnityEngine.Rigidbody2D m_ExplodingObjectRigidBody;
    private PhysicsObject m_ExplodingObjectPhysicsObject;

    // Private variables.
    private System.Collections.Generic.List<float> m_LegRotations;
    private UnityEngine.Transform m_DinghyTransform;
    private UnityEngine.Transform m_ExplodingObjectTransform;
    /// <summary>
    /// World offsets of the dinghy and the bomb from the monkey, taken in Awake, so OnEnable can
    /// place them back around the monkey's reset position.
    /// </summary>
    private UnityEngine.Vector3 m_DinghyOffset;
    private UnityEngine.Vector3 m_ExplodingObjectOffset;
    private UnityEngine.Vector3 m_InitialRotation;
    /// <summary>
    /// True from the first TriggerMonkeyFall until OnEnable; it blocks later collision handling and
    /// the bomb throw.
    /// </summary>
    private bool m_HasFallen;
    /// <summary>
    /// Set once the bomb is thrown; after that an explosion no longer knocks the monkey over.
    /// </summary>
    private bool m_HasThrownBomb;

    protected override void Awake() {
        base.Awake();

        OnCollisionEvent += HandleCollisionEvent;
        m_DinghyTransform = m_Dinghy.transform;
        // Measured in Awake before physics has moved anything, so the offset holds the layout as
        // placed in the scene.
        m_DinghyOffset = m_DinghyTransform.position - transform.position;
        m_InitialRotation = m_Transform.localEulerAngles;

        m_LegRotations = new System.Collections.Generic.List<float>(m_Legs.Count);

        // Rotation stays locked while the monkey sits; TriggerMonkeyFall unlocks it.
        m_RigidBody.fixedAngle = true;

        if (m_ExplodingObject) {
            m_ExplodingObjectRigidBody = m_ExplodingObject.rigidbody2D;
            m_ExplodingObjectJoint = m_ExplodingObject.GetComponent<UnityEngine.DistanceJoint2D>();
            m_ExplodingObjectPhysicsObject = m_ExplodingObject.GetComponent<PhysicsObject>();
            m_ExplodingObjectTransform = m_ExplodingObject.transform;
            m_ExplodingObjectOffset = m_ExplodingObjectTransform.position - transform.position;
            m_ExplodingObject.OnExploded += OnObjectExplosion;
            // The held bomb is not an ocean object; ReleaseBomb or TriggerMonkeyFall turns this
            // back on.
            m_ExplodingObjectPhysicsObject.m_IsOceanObject = false;
        }

        // The list starts empty, so the index of each added angle matches the index of its leg.
        for (int legIndex = 0; legIndex < m_Legs.Count; ++legIndex)
        {
            m_LegRotations.Add(m_Legs[legIndex].localEulerAngles.z);
        }
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Water checks stay off while the monkey is seated and are turned on only by
        // TriggerMonkeyFall.
        m_WaterCheckEnabled = false;
        // The local position is zeroed first because the dinghy and bomb are then placed from the
        // resulting world position.
        m_Transform.localPosition = UnityEngine.Vector3.zero;
        m_Dinghy.transform.position = m_Transform.position + m_DinghyOffset;
        m_HasFallen = false;
        m_RigidBody.fixedAngle = true;
        if (m_ExplodingObject) {
            m_ExplodingObject.transform.position = m_Transform.position + m_ExplodingObjectOffset;
            // Re-attaches the bomb to its joint and clears motion left over from a previous throw
            // or fall.
            m_ExplodingObjectJoint.enabled = true;
            m_ExplodingObjectRigidBody.fixedAngle = true;
            m_ExplodingObjectRigidBody.velocity = UnityEngine.Vector2.zero;
            m_ExplodingObjectRigidBody.angularVelocity = 0.0f;
            m_ExplodingObjectPhysicsObject.m_IsOceanObject = false;
        }

        for(int legIndex = 0; legIndex < m_Legs.Count; ++legIndex)
        {
            m_Legs[legIndex].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[legIndex]);
        }
        if (m_Tail) {
            m_Tail.SetActive(false);
        }
        // A chilling monkey lets its head tilt; otherwise the head is held level.
        m_MonkeyHead.m_FixHeadAngle = !m_IsChilling;

        m_Dinghy.gameObject.SetActive(true);
        m_Transform.localEulerAngles = m_InitialRotation;
        m_RigidBody.velocity = UnityEngine.Vector2.zero;
        m_RigidBody.angularVelocity = 0.0f;
        // Clearing Active makes any running UpdateLegFlap coroutine leave its loop on its next
        // check.
        m_LegOscillator.Active = false;
        m_LegOscillator.Reset();
        m_HasThrownBomb = false;
        if(m_FallingLimbs) 
        {
            m_FallingLimbs.SetActive(false);
            m_StandardLimbs.SetActive(true);
        }

        if(m_Mouth != null && m_Drink != null)
        {
            m_Mouth.SetActive(false);
            m_Drink.SetActive(true);
        }
    }

    /// <summary>
    /// Runs once per frame while the oscillator is active. With more than four legs it animates
    /// from leg 4, otherwise from leg 0; e.g. 8 legs animate indices 4 to 7, and 4 legs animate 0
    /// to 3. The first pair swings in opposite directions by the offset, while the second pair uses
    /// its absolute value so those legs kick one way only. Oscillator time runs at half speed once
    /// the monkey has hit water.
    /// </summary>
    private System.Collections.IEnumerator UpdateLegFlap()
    {
        while (m_LegOscillator.Active)
        {
            int startIndex = m_Legs.Count > 4 ? 4 : 0;
            m_LegOscillator.Update(UnityEngine.Time.deltaTime * (HasHitWater ? 0.5f : 1.0f));
            m_Legs[startIndex].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[startIndex] + m_LegOscillator.Offset);
            m_Legs[startIndex+1].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[startIndex+1] - m_LegOscillator.Offset);

            // With two legs only the first pair is animated.
            if (m_Legs.Count > 2)
            {
                m_Legs[startIndex+2].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[startIndex+2] - UnityEngine.Mathf.Abs(m_LegOscillator.Offset));
                m_Legs[startIndex+3].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[startIndex+3] + UnityEngine.Mathf.Abs(m_LegOscillator.Offset));
            }
            yield return null;
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
    }

    /// <summary>
    /// Called from TriggerMonkeyFall; each call starts another coroutine, which runs until Active
    /// is cleared.
    /// </summary>
    public void TriggerLegFlap()
    {
        m_LegOscillator.Active = true;
        StartCoroutine("UpdateLegFlap");
    }

    /// <summary>
    /// Only a hit while seated counts: it knocks the monkey over and, when a hit-marker effect
    /// index is set (non-negative), shows that effect at the contact point.
    /// </summary>
    public override void HandleCollisionEvent(PhysicsObject physicsObject, UnityEngine.GameObject otherObject, UnityEngine.Vector2 position) {
        if (!m_HasFallen) {
            TriggerMonkeyFall();
            if(PhysicsObject.s_HitMarkerEffectIndex >= 0)
            {
                ParticleManager.SharedManager.TriggerEffect(PhysicsObject.s_HitMarkerEffectIndex, position, UnityEngine.Color.white, false, 0);
            }
        }
    }

    /// <summary>
    /// Subscribed in Awake. If the bomb goes off while still held, the monkey falls, is pushed up
    /// and to the right along (1,1) by a random amount between the min and max forces, and gets a
    /// random torque; after a throw the explosion has no effect here.
    /// </summary>
    private void OnObjectExplosion() {
        // Detect if the player destroyed the bomb from within range.
        if (!m_HasThrownBomb) {
            TriggerMonkeyFall();
            m_RigidBody.AddForce(new UnityEngine.Vector2(1.0f, 1.0f) * UnityEngine.Random.Range(m_MinExplosionForce, m_MaxExplosionForce));
            m_RigidBody.AddTorque(UnityEngine.Random.Range(m_MinExplosionTorque, m_MaxExplosionTorque));
        }
    }

    protected override void Update() {
        base.Update();

        // Release a bomb if appropriate.
        if (!m_HasThrownBomb && m_ExplodingObject != null && !m_HasFallen && m_ExplodingObjectJoint.enabled) {
            UnityEngine.Vector3 playerPosition = GameController.CurrentPlayerPosition;
            UnityEngine.Vector3 monkeyPosition = m_Transform.position;

            // Enough to trigger?
            if ((playerPosition - monkeyPosition).sqrMagnitude < m_BombThrowDistance * m_BombThrowDistance) {
                // Motion is cleared before the push so the bomb's path comes only from
                // m_ThrowForce.
                m_ExplodingObjectJoint.enabled = false;
                m_ExplodingObjectRigidBody.velocity = UnityEngine.Vector2.zero;
                m_ExplodingObjectRigidBody.angularVelocity = 0.0f;
                m_ExplodingObjectRigidBody.AddForce(m_ThrowForce);
                m_HasThrownBomb = true;

                StartCoroutine("ReleaseBomb");
            }
        }
    }

    /// <summary>
    /// Swings leg 0 out and back over about a third of a second: the factor grows by three times
    /// deltaTime, and angle = 90 × sin(factor × π) peaks at 90 degrees when the factor is 0.5 and
    /// falls back toward 0 near 1. Only after the swing does the bomb become an ocean object.
    /// </summary>
    private System.Collections.IEnumerator ReleaseBomb() {
        float bombReleaseFactor = 0.0f;
        float angle = 0.0f;
        while (bombReleaseFactor < 1.0f) {
            bombReleaseFactor += UnityEngine.Time.deltaTime*3.0f;
            angle = 90.0f * UnityEngine.Mathf.Sin(bombReleaseFactor * (float)System.Math.PI);
            m_Legs[0].localEulerAngles = new UnityEngine.Vector3(0, 0, m_LegRotations[0] - angle);
            yield return null;
        }

        // Enable bomb ocean collision after string has finished.
        m_ExplodingObjectPhysicsObject.m_IsOceanObject = true;
    }

    /// <summary>
    /// Guarded by m_HasFallen, so a second call does nothing.
    /// </summary>
    public void TriggerMonkeyFall()
    {
        if(!m_HasFallen)
        {
            if(m_Mouth != null && m_Drink != null)
            {
                m_Mouth.SetActive(true);
                m_Drink.SetActive(false);
            }

            if(m_FallingLimbs) 
            {
                m_FallingLimbs.SetActive(true);
                m_StandardLimbs.SetActive(false);
            }

            m_WaterCheckEnabled = true;

            if (m_Tail) {
                m_Tail.SetActive(true);
            }
            m_RigidBody.fixedAngle = false;
            // Disabling the dinghy's joint lets the monkey and the dinghy separate.
            m_Dinghy.DistanceJoint.enabled = false;
            m_MonkeyHead.m_FixHeadAngle = false;
            m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
            // Moving to the collided layer changes which objects the monkey collides with from now
            // on.
            gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;
            TriggerLegFlap();
            if (m_ExplodingObject) {
                m_ExplodingObjectRigidBody.fixedAngle = false;
                m_ExplodingObjectJoint.enabled = false;
            }
            // The bomb becomes an ocean object when the monkey falls, whether or not it was
            // thrown.
            if (m_ExplodingObjectPhysicsObject) {
                m_ExplodingObjectPhysicsObject.m_IsOceanObject = true;
            }
            m_HasFallen = true;
        }
    }
}
