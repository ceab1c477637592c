/*
 * When the player's rigid body collides with this kinematic body, the body is made dynamic and
 * unparented so physics takes over. Later hits do nothing while it stays non-kinematic.
 */
using UnityEngine;

public class AutoDetach : MonoBehaviour 
{
	Rigidbody2D m_RigidBody;
	Transform m_Transform;
	
	void Awake()
	{
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_Transform = transform;
	}
	
	void OnCollisionEnter2D(Collision2D collision)
	{
		if(m_RigidBody.isKinematic
			&&collision.rigidbody == GameController.SharedController.PlayerRigidBody)
		{
			m_RigidBody.isKinematic = false;
			m_Transform.parent = null;
		}
	}
}
