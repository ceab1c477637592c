/*
 * Restores a group of child physics objects to their starting layout each time this object is
 * enabled. Awake records every direct child's local position, rotation, collider, PhysicsObject
 * and hinge joints once. OnDisable turns all hinge joints off. OnEnable runs Reset, which
 * reactivates the children, puts them back in place and then turns the joints on again.
 */
using UnityEngine;
using System.Collections.Generic;
public class PhysicsObjectComplex : MonoBehaviour
{
    /// <summary>
    /// Snapshot of one child taken in Awake; Reset writes the stored position and rotation back
    /// onto the stored transform.
    /// </summary>
    private struct ObjectData
    {
        public Vector3 position;
        public Vector3 rotation;
        public Transform transform;
        public PhysicsObject physicsObject;
        public Collider2D collider;
        public HingeJoint2D[] hingeJoints;
    }
    
    public bool m_ForceReset;
    private List<ObjectData> m_ObjectData = new List<ObjectData>();
    private Transform m_Transform;
    private bool m_HasInitialised;
    /// <summary>
    /// Only children present at Awake are captured; children added later are never reset.
    /// </summary>
    void Awake()
    {
        m_Transform = transform;
        int childCount = m_Transform.childCount;
        for(int nIter = 0; nIter < childCount; ++nIter)
        {
            ObjectData objectData = new ObjectData();
            objectData.transform = m_Transform.GetChild(nIter);
            objectData.position = objectData.transform.localPosition;
            objectData.rotation = objectData.transform.localEulerAngles;
            objectData.collider = objectData.transform.collider2D;
            objectData.physicsObject = objectData.transform.GetComponent<PhysicsObject>();
            objectData.hingeJoints = objectData.transform.GetComponents<HingeJoint2D>();
            m_ObjectData.Add(objectData);
        }
        
        m_HasInitialised = true;
    }
    
    /// <summary>
    /// Every child is reactivated and moved back first, so that no joint is switched on while a
    /// body is still at its old place.
    /// </summary>
    void Reset()
    {
        for(int nIter = 0; nIter < m_ObjectData.Count; ++nIter)
        {
            m_ObjectData[nIter].transform.gameObject.SetActive(true);
            if(m_ObjectData[nIter].physicsObject != null)
            {
                m_ObjectData[nIter].physicsObject.Reset();
            }
            
            m_ObjectData[nIter].transform.localPosition = m_ObjectData[nIter].position;
            m_ObjectData[nIter].transform.localEulerAngles = m_ObjectData[nIter].rotation;
        }
        
        
        // When a joint is re-enabled, collisions between the child's collider and its connected
        // body's collider are ignored, so the two joined parts do not push against each other.
        for(int nIter = 0; nIter < m_ObjectData.Count; ++nIter)
        {
            for(int jIter = 0; jIter < m_ObjectData[nIter].hingeJoints.Length; ++jIter)
            {
                m_ObjectData[nIter].hingeJoints[jIter].enabled = true;
                if(m_ObjectData[nIter].hingeJoints[jIter].connectedBody)
                {
                    Collider2D otherCollider = m_ObjectData[nIter].hingeJoints[jIter].connectedBody.collider2D;
                    Physics2D.IgnoreCollision(m_ObjectData[nIter].collider, otherCollider);
                }
            }
        }
    }
    
    void OnDisable()
    {
        for(int nIter = 0; nIter < m_ObjectData.Count; ++nIter)
        {
            for(int jIter = 0; jIter < m_ObjectData[nIter].hingeJoints.Length; ++jIter)
            {
                m_ObjectData[nIter].hingeJoints[jIter].enabled = false;
            }
        }
    }
    
    /// <summary>
    /// Awake always runs before OnEnable, so Reset also runs on the first enable; that pass only
    /// restores the values captured moments earlier.
    /// </summary>
    void OnEnable()
    {
        if(m_HasInitialised)
        {
            Reset();
        }
    }
}
