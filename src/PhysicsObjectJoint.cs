/*
 * Hangs a pooled physics object from this anchor with a zero-length DistanceJoint2D. On enable,
 * with chance m_Probability, it takes a free object of type m_ObjectType from ObjectPool, moves it
 * here and connects it to the joint. It then listens to that object's collision and detach events.
 * A collision or a detach request drops the joint. OnDisable hands the object back to the pool if
 * it is still attached, and otherwise orphans it.
 */
using UnityEngine;
public class PhysicsObjectJoint : MonoBehaviour
{
    public string m_ObjectType;
    public bool m_FixAngle;
    public bool m_UnfixAngleOnCollision;
    /// <summary>
    /// Compared against Random.Range(0, 1), whose result can include both ends: 1.0 always spawns,
    /// and 0.0 spawns only on an exact 0 roll.
    /// </summary>
    [HideInInspector] public float m_Probability = 1.0f;

    private Rigidbody2D m_RigidBody2D;
    private DistanceJoint2D m_DistanceJoint;
    private PhysicsObject m_PhysicsObject;
    private Transform m_ObjectTransform;
    private Vector2 m_InitialPosition;
    private Transform m_Transform;
    private int m_ObjectTypeHash;

    public Vector2 InitialPosition { get { return m_InitialPosition; } }
    public Transform CachedTransform { get { return m_Transform; } }
    public Rigidbody2D CachedRigidBody { get { return m_RigidBody2D; } }
    
    void Awake()
    {
        m_Transform = transform;
        m_PhysicsObject = null;
        m_InitialPosition = m_Transform.localPosition;
        m_DistanceJoint = GetComponent<DistanceJoint2D>();
        m_RigidBody2D = GetComponent<Rigidbody2D>();
        // A distance of zero holds the connected body right on the anchor.
        m_DistanceJoint.distance = 0.0f;
        // The string's hash is the key for every pool call, so it must match the key the pool uses
        // for that type.
        m_ObjectTypeHash = m_ObjectType.GetHashCode();
    }
    
    void OnEnable()
    {
        // Skips spawning while an object is still held from an earlier enable.
        if(!m_ObjectTransform)
        {
            if(Random.Range(0.0f, 1.0f) <= m_Probability)
            {
                m_ObjectTransform = ObjectPool.sm_ObjectPool.GetFreeObject(m_ObjectTypeHash);
                if(m_ObjectTransform)
                {
                    m_ObjectTransform.gameObject.SetActive(true);
                    // Unparented so the object moves in world space, driven by the joint and not
                    // by this anchor's transform.
                    m_ObjectTransform.parent = null;
                    m_ObjectTransform.position = m_Transform.position;
                    m_PhysicsObject = m_ObjectTransform.GetComponent<PhysicsObject>();
                    // Some pooled prefabs keep their PhysicsObject on the first child and not on
                    // the root.
                    if(!m_PhysicsObject)
                    {
                        m_PhysicsObject = m_ObjectTransform.GetChild(0).GetComponent<PhysicsObject>();
                    }
                    
                    m_PhysicsObject.Reset();
                    m_PhysicsObject.OnCollisionEvent += OnCollision;
                    m_PhysicsObject.SendDetachRequest += Detach;
                    m_DistanceJoint.connectedBody = m_PhysicsObject.CachedRigidBody;
                    if(m_FixAngle)
                    {
                        m_PhysicsObject.CachedRigidBody.fixedAngle = true;
                    }
                }
            }
        }
    }
    
    public void Detach()
    {
        m_DistanceJoint.connectedBody = null;
    }
    
    /// <summary>
    /// A body that is still connected goes back to the pool. A body that has already been released
    /// by a collision or a Detach call is orphaned, so it can keep falling. In both cases the event
    /// handlers are removed first, so that later events cannot reach this anchor.
    /// </summary>
    void OnDisable()
    {
        if(m_DistanceJoint.connectedBody != null)
        {
            m_DistanceJoint.connectedBody = null;
            if(m_ObjectTransform)
            {
                m_PhysicsObject.OnCollisionEvent -= OnCollision;
                m_PhysicsObject.SendDetachRequest -= Detach;
                ObjectPool.sm_ObjectPool.ReturnPooledObject(m_ObjectTypeHash, m_ObjectTransform);
                m_ObjectTransform = null;
            }
        }
        else
        {
            if(m_ObjectTransform)
            {
                m_PhysicsObject.OnCollisionEvent -= OnCollision;
                m_PhysicsObject.SendDetachRequest -= Detach;
                ObjectPool.sm_ObjectPool.OrphanPooledObject(m_ObjectTypeHash, m_ObjectTransform, m_PhysicsObject.transform);
                m_ObjectTransform = null;
            }
        }
    }
    
    private void OnCollision(PhysicsObject physicsObject, GameObject otherObject, Vector2 position)
    {
        // Collision events from any object other than the one this anchor holds are ignored.
        if(physicsObject == m_PhysicsObject)
        {
            m_DistanceJoint.connectedBody = null;
            if(m_UnfixAngleOnCollision)
            {
                m_PhysicsObject.CachedRigidBody.fixedAngle = false;
            }
        }
    }
}
