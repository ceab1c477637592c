/*
 * Lights a torch only at night. In daytime, enabling it stops the particles, hides the light and
 * deactivates the torch. Any collision that its PhysicsObject reports puts out both the flame and
 * the light.
 */
using UnityEngine;

public class Torch : MonoBehaviour
{	
	public ParticleSystem m_ParticleSystem;
	public Transform m_Light;

	void Awake()
	{
		PhysicsObject physicsObject = GetComponent<PhysicsObject>();
		physicsObject.OnCollisionEvent += OnCollisionEvent;
	}
		
	void OnEnable()
	{
		if(GameController.SharedController.m_Sky.IsNightTime())
		{
			m_ParticleSystem.Play();
			m_Light.gameObject.SetActive(true);
		}
		else
		{
			m_ParticleSystem.Stop();
			m_Light.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}
	}

	private void OnCollisionEvent(PhysicsObject thisObject, GameObject otherObject, Vector2 position)
	{
		m_ParticleSystem.Stop();
		m_Light.gameObject.SetActive(false);
	}
}
