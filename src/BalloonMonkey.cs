/*
 * Drives a balloon-carried monkey that may also hang a mine below it on a DistanceJoint2D. Awake
 * caches the rest offsets and leg angles, and OnEnable restores them and decides from the
 * difficulty whether the mine is kept and what flag is passed to SetInert. Update lets go of the
 * mine when the player comes close below and to the left. A collision, or the mine's explosion
 * while still attached, calls TriggerMonkeyFall once; it frees rotation, detaches balloon and
 * mine, and starts the leg-flap coroutine. m_HasFallen and m_HasDroppedMine gate every later step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BalloonMonkey : PhysicsObject
{
    public Balloon m_Balloon;

    public MonkeyHead m_MonkeyHead;

    public Oscillator m_LegOscillator;

    public List<Transform> m_Legs;

    public Transform m_ExplodingObject;

    public float m_MinExplosionForce;
    public float m_MaxExplosionForce;
    public float m_MinExplosionTorque;
    public float m_MaxExplosionTorque;

    public GameObject m_FallingLimbs;
    public GameObject m_StandardLimbs;

    private ExplodeScript m_ExplodingObjectScript;
    private DistanceJoint2D m_ExplodingObjectJoint;
    private PhysicsObject m_PhysicsObject;
    private Rigidbody2D m_ExplodingObjectRigidBody;

    /// <summary>
    /// Rest z angle of each leg, in the same order as m_Legs; the flap and release animations add
    /// offsets to these values.
    /// </summary>
    private List<float> m_LegRotations;

    private Transform m_BalloonTransform;
    private Vector3 m_BalloonOffset;

    private Vector3 m_ExplodingObjectOffset;

    private Vector3 m_InitialRotation;
    private bool m_HasFallen;
    public float m_MineDropDistance = 2.0f;
    private bool m_HasDroppedMine;

    protected override void Awake()
    {
        base.Awake();

        OnCollisionEvent += HandleCollisionEvent;

        m_BalloonTransform = m_Balloon.transform;

        // Offsets are captured here so that OnEnable can put the balloon and mine back in the same
        // place relative to the monkey.
        m_BalloonOffset = m_BalloonTransform.position - transform.position;

        m_InitialRotation = m_Transform.localEulerAngles;

        m_LegRotations = new List<float>(m_Legs.Count);

        m_PhysicsObject = GetComponent<PhysicsObject>();

        // While a mine hangs below, the body's rotation is locked, so the joint cannot swing it
        // round; TriggerMonkeyFall unlocks it.
        if (m_ExplodingObject)
        {
            m_RigidBody.fixedAngle = true;
            m_ExplodingObjectScript = m_ExplodingObject.GetComponent<ExplodeScript>();
            m_ExplodingObjectRigidBody = m_ExplodingObject.rigidbody2D;
            m_ExplodingObjectJoint = GetComponent<DistanceJoint2D>();

            m_ExplodingObjectOffset = m_ExplodingObject.position - transform.position;

            if (m_ExplodingObjectScript)
            {
                m_ExplodingObjectScript.OnExploded += OnObjectExplosion;
            }
        }
        else
        {
            m_RigidBody.fixedAngle = false;
        }

        for (int loop=0; loop<m_Legs.Count; loop++)
        {
            m_LegRotations.Add(m_Legs[loop].localEulerAngles.z);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_HasFallen = false;
        // Resets the monkey to its parent's origin and clears speed, angles and the oscillator, so
        // each enable starts from the rest pose.
        m_Transform.localPosition = Vector3.zero;

        m_Balloon.transform.position = m_Transform.position + m_BalloonOffset;
        if (m_ExplodingObject)
        {
            m_ExplodingObject.transform.position = m_Transform.position + m_ExplodingObjectOffset;
            m_ExplodingObjectJoint.enabled = true;
            m_ExplodingObjectRigidBody.fixedAngle = true;
            m_HasDroppedMine = false;
        }

        for (int loop = 0; loop < m_Legs.Count; loop++)
        {
            m_Legs[loop].localEulerAngles = new Vector3(0, 0, m_LegRotations[loop]);
        }

        m_MonkeyHead.m_FixHeadAngle = true;

        m_Balloon.gameObject.SetActive(true);

        m_Transform.localEulerAngles = m_InitialRotation;

        m_RigidBody.velocity = Vector2.zero;
        m_RigidBody.angularVelocity = 0;

        m_LegOscillator.Active = false;
        // Setting Active to false also ends any UpdateLegFlap coroutine at its next loop check.
        m_LegOscillator.Reset();

        if (m_FallingLimbs)
        {
            m_FallingLimbs.SetActive(false);
            m_StandardLimbs.SetActive(true);
        }
        if (m_ExplodingObject)
        {
            float mineDropChance = 0;
            float mineLiveChance = 0;
            // Each difficulty sets two chances. A roll at or above mineDropChance removes the mine
            // for this spawn. For example, on Easy the roll must be under 0.25 for the mine to
            // stay. Hard leaves mineLiveChance at 0, so SetInert always gets false there.
            switch (GameController.SharedController.CurrentDifficulty)
            {
                case GameController.DifficultyType.Easy:
                    {
                        mineDropChance = 0.25f;
                        mineLiveChance = 1f;
                    }
                    break;
                case GameController.DifficultyType.Normal:
                    {
                        mineDropChance = 0.5f;
                        mineLiveChance = 0.25f;
                    }
                    break;
                case GameController.DifficultyType.Hard:
                    {
                        mineDropChance = 0.75f;
                    }
                    break;
                default:
                    {
                        mineDropChance = 1;
                    }
                    break;
            }

            if (!(Random.Range(0f, 1f) < mineDropChance))
            {
                m_HasDroppedMine = true;
                m_ExplodingObjectJoint.enabled = false;
                // The mine is pushed 100 units down and unjointed instead of deactivated, and
                // m_HasDroppedMine stops the proximity drop in Update.
                m_ExplodingObject.transform.position = m_Transform.position + m_ExplodingObjectOffset + new Vector3(0, -100, 0);
            }

            if (!m_HasDroppedMine && m_ExplodingObjectScript)
            {
                // The first argument is true with probability mineLiveChance; the two numbers are
                // passed to SetInert unchanged.
                m_ExplodingObjectScript.SetInert(Random.Range(0f, 1f) < mineLiveChance, 1.35f, 0.62f);
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (!m_HasFallen && !m_HasDroppedMine && m_ExplodingObjectJoint && m_ExplodingObject.gameObject.activeSelf)
        {
            Vector3 player = GameController.CurrentPlayerPosition;
            Vector3 monkey = m_Transform.position;
            // A squared distance is compared with the squared limit, so no square root is needed.
            // For example, a limit of 2 gives a threshold of 4.
            float distanceToPlayer = Vector3.SqrMagnitude(GameController.CurrentPlayerPosition - m_Transform.position);

            // The mine only drops when the player is both left of and below the monkey and within
            // m_MineDropDistance.
            if (player.x < monkey.x && player.y < monkey.y && distanceToPlayer < m_MineDropDistance*m_MineDropDistance)
            {
                StartCoroutine("ReleaseMine");
                m_ExplodingObjectJoint.enabled = false;
                m_HasDroppedMine = true;
            }
        }
    }

    /// <summary>
    /// Runs once per frame while the oscillator is active, adding its Offset to every leg's rest
    /// angle; time runs at half speed after HasHitWater.
    /// </summary>
    private IEnumerator UpdateLegFlap()
    {
        while (m_LegOscillator.Active)
        {
            m_LegOscillator.Update(Time.deltaTime * (HasHitWater ? 0.5f : 1f));

            for (int loop = 0; loop < m_Legs.Count; loop++)
            {
                m_Legs[loop].localEulerAngles = new Vector3(0, 0, m_LegRotations[loop] + m_LegOscillator.Offset);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Animates the drop only: the factor grows by 3 per second, so the motion lasts about a third
    /// of a second. The angle follows 30·sin(factor·π), peaking at 30° halfway. The first two legs
    /// turn one way and the rest the other.
    /// </summary>
    private IEnumerator ReleaseMine()
    {
        float mineReleaseFactor=0;
        float angle = 0;
        while(mineReleaseFactor < 1f)
        {
            mineReleaseFactor += Time.deltaTime * 3f;
            angle = (30 * Mathf.Sin(mineReleaseFactor * Mathf.PI));
            for (int loop = 0; loop < m_Legs.Count; loop++)
            {
                if (loop < 2)
                {
                    m_Legs[loop].localEulerAngles = new Vector3(0, 0, m_LegRotations[loop] + angle);
                }
                else {
                    m_Legs[loop].localEulerAngles = new Vector3(0, 0, m_LegRotations[loop] - angle);
                }
            }
            yield return null;
        }
        
    }

    protected override void OnDisable()
    {
        base.OnDisable();

    }
    public void TriggerLegFlap()
    {
        m_LegOscillator.Active = true;

        StartCoroutine("UpdateLegFlap");
    }

    public override void HandleCollisionEvent(PhysicsObject physicsObject, GameObject otherObject, Vector2 position)
    {
        if (!m_HasFallen)
        {
            TriggerMonkeyFall();

			if (s_HitMarkerEffectIndex >= 0)
			{
				ParticleManager.SharedManager.TriggerEffect(s_HitMarkerEffectIndex, position, Color.white, false, 0);
			}
        }
    }

    private void OnObjectExplosion()
    {
        // An explosion moves the monkey only if the mine was still attached; the push is up and to
        // the right with a random strength and spin.
        if (!m_HasDroppedMine)
        {
            if (!m_HasFallen)
            {
                TriggerMonkeyFall();
            }

            m_RigidBody.AddForce(new Vector2(1, 1) * Random.Range(m_MinExplosionForce, m_MaxExplosionForce));
            m_RigidBody.AddTorque(Random.Range(m_MinExplosionTorque, m_MaxExplosionTorque));
        }
    }
    public void TriggerMonkeyFall()
    {
        // Guarded so that repeated hits or an explosion after a hit apply the fall only once.
        if (!m_HasFallen)
        {
            if (m_FallingLimbs)
            {
                m_FallingLimbs.SetActive(true);
                m_StandardLimbs.SetActive(false);
            }

            m_RigidBody.fixedAngle = false;
            m_Balloon.DistanceJoint.enabled = false;

            m_MonkeyHead.m_FixHeadAngle = false;
            m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);

            // Moving to the collided layer changes which objects the fallen monkey still collides
            // with.
            gameObject.layer = GameController.s_PhysicsObjectCollidedLayer;

            TriggerLegFlap();

            if (m_ExplodingObject)
            {
                m_ExplodingObjectRigidBody.fixedAngle = false;
                m_ExplodingObjectJoint.enabled = false;
            }

            m_HasFallen = true;

            // A collision sound is skipped if the last one on m_PhysicsObject played within the
            // past 0.5 seconds.
            if (Time.time - m_PhysicsObject.LastCollisionSoundTime > 0.5f)
            {
                m_PhysicsObject.TriggerCollisionSound(1000f);
            }
        }
    }
}
