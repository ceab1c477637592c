/*
 * Swings the bell once per enable when the player's horse enters its trigger. A coroutine steps
 * the oscillator each frame and rotates the rigid body to its offset until the oscillator reports
 * inactive.
 */
using UnityEngine;
using System.Collections;

public class Bell : MonoBehaviour 
{
	public Oscillator m_Oscillator;

	bool m_HasRung = false;
	Rigidbody2D m_RigidBody2D;
	
	void Awake()
	{
		m_RigidBody2D = rigidbody2D;;
	}

	void OnEnable()
	{
		// Re-arms the bell each time the object is enabled.
		m_HasRung = false;
	}
	
	void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider.gameObject == GameController.SharedController.PlayerHorse.gameObject)
		{
			Ring();
		}
	}
	
	IEnumerator UpdateRing()
	{ 
		while(m_Oscillator.Active)
		{
			m_Oscillator.Update(Time.deltaTime);
			
			// MoveRotation takes degrees, so the oscillator offset is applied as an angle.
			m_RigidBody2D.MoveRotation(m_Oscillator.Offset);
			
			yield return null;
		}		
	}
	
	void Ring()
	{
		if(!m_HasRung)
		{
			m_Oscillator.Active = true;
			StartCoroutine("UpdateRing");
			m_HasRung = true;
		}
	}
}
