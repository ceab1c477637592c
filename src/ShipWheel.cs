/*
 * Spins m_WheelTransform once when the player's rigidbody enters the trigger. Speed starts at
 * m_InitialWheelSpeed and falls by m_WheelDeceleration per second until it is no longer positive.
 * For example, 360 and 180 stop the wheel after 2 s and about 360 degrees. OnEnable re-arms the
 * trigger.
 */
using UnityEngine;
using System.Collections;

public class ShipWheel : MonoBehaviour
{
	public Transform m_WheelTransform;
	public float m_InitialWheelSpeed;
	public float m_WheelDeceleration;

	Collider2D m_Collider;

	private bool m_HasSpun;
	private float m_WheelSpeed;

	void Awake()
	{
		m_Collider = collider2D;
	}

	private IEnumerator UpdateSpin()
	{
		m_WheelSpeed = m_InitialWheelSpeed;
		while(m_WheelSpeed > 0.0f)
		{
			// Subtracting from z turns the wheel clockwise.
			m_WheelTransform.localEulerAngles = new Vector3(0.0f, 0.0f, m_WheelTransform.localEulerAngles.z - m_WheelSpeed * Time.deltaTime);
			m_WheelSpeed -= m_WheelDeceleration * Time.deltaTime;
			yield return null;
		}
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		if(!m_HasSpun)
		{
			if(collision.rigidbody2D == GameController.SharedController.PlayerRigidBody)
			{
				StartCoroutine("UpdateSpin");
				m_HasSpun = true;
				m_Collider.enabled = false;
				SFXManager.SharedManager.PlaySFX(ref SFXManager.SharedManager.m_WheelSpinSound);
			}
		}
	}

	void OnEnable()
	{
		m_HasSpun = false;
		m_Collider.enabled = true;
	}
}
