/*
 * Restores the world rotation captured in Awake every LateUpdate, undoing rotation applied earlier
 * that frame, such as a parent's.
 */
using UnityEngine;
public class FixAngle : MonoBehaviour 
{
    Transform m_Transform;
    Vector3 m_InitialRotation;
	// Use this for initialization
	void Awake () 
    {
        m_Transform = transform;
        m_InitialRotation = m_Transform.eulerAngles;
	}
    void LateUpdate()
    {
        m_Transform.eulerAngles = m_InitialRotation;
    }
}
