/*
 * Each time the object is enabled, sets the hinge's connected anchor to the object's current world
 * position.
 */
using UnityEngine;

public class SpinningWheel : MonoBehaviour
{
	Transform m_Transform;
	HingeJoint2D m_HingeJoint;

	void Awake()
	{
		m_Transform = transform;
		m_HingeJoint = GetComponent<HingeJoint2D>();
	}

	void OnEnable()
	{
		m_HingeJoint.connectedAnchor = m_Transform.position;
	}
}
