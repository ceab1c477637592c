/*
 * Drops a trap door when the player's rigidbody enters the trigger. The door's collider is
 * disabled and it is made dynamic, so it falls without hitting anything. At the same time a
 * coroutine swings the lever with a bounce and crossfades the lights from red to green. OnEnable
 * resets the lever, the lights and a kinematic, solid door.
 */
using UnityEngine;
using System.Collections;

public class TrapDoorButton : MonoBehaviour
{
	public Transform m_WheelTransform;
	public float m_WheelSpeed;
	public Rigidbody2D m_TrapDoor;
	public float m_LightSwitchSpeed = 1.0f;
	public tk2dSprite m_GreenLight;
	public tk2dSprite m_RedLight;
	public bool forceTrigger;

	Collider2D m_Collider;
	bool m_HasSpun;
	
	void Awake()
	{
		m_Collider = collider2D;
	}
	
	private IEnumerator UpdateSpin()
	{
		float fraction = 0.0f;
		while(fraction < 1.0f)
		{
			// With m_WheelSpeed 2, the swing takes about half a second.
			fraction += m_WheelSpeed * Time.deltaTime;
			float bouncedFraction = MathHelpers.BounceTime(fraction);
			UpdateLever(bouncedFraction);
			// The lights fade m_LightSwitchSpeed times faster than the lever moves; UpdateLights
			// clamps the result to 0–1.
			UpdateLights(fraction * m_LightSwitchSpeed);
			yield return null;
		}
		// The last step can overshoot 1, so both the lights and the lever are snapped to their end
		// values.
		UpdateLights(1.0f);
		UpdateLever(1.0f);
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
				m_TrapDoor.collider2D.enabled = false;
				m_TrapDoor.isKinematic = false;
			}
		}
	}
	
	void UpdateLever(float ratio)
	{
		// A ratio of 0 gives +45 degrees and a ratio of 1 gives -45 degrees.
		m_WheelTransform.localEulerAngles = new Vector3(0.0f, 0.0f, -(-45.0f + 90.0f * ratio));
	}

	void UpdateLights(float ratio)
	{
		ratio = Mathf.Clamp01(ratio);
		m_GreenLight.color = new Color(1.0f, 1.0f, 1.0f, ratio);
		m_RedLight.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - ratio);
    }

    void Update()
    {
        if(forceTrigger)
        {
            StartCoroutine("UpdateSpin");
            forceTrigger = false;
        }
    }

	void OnEnable()
	{
		UpdateLever(0.0f);
		UpdateLights(0.0f);
		m_HasSpun = false;
		m_Collider.enabled = true;
		m_TrapDoor.isKinematic = true;
		m_TrapDoor.collider2D.enabled = true;
	}
}
