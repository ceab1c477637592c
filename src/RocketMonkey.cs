/*
 * Drives a monkey that rides an optional exploding object held by a distance joint, with leg poses
 * built from rest angles captured once in Awake. OnEnable puts the monkey, its legs, head and the
 * tethered object back into the riding pose, so the same instance can be reused. Any collision
 * other than with its own tethered object, or that object's explosion, leads to TriggerMonkeyFall.
 * That runs once until the next enable: it unlocks rotation, frees the head, swaps to falling
 * limbs, changes layer, cuts the joint and starts the leg-flap coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RocketMonkey : PhysicsObject 
{
	public				MonkeyHead			m_MonkeyHead;
	public				Oscillator 			m_LegOscillator;
	public				List<Transform> 	m_Legs;
	public				ExplodeScript		m_ExplodingObject;
	public 				float 				m_MinExplosionForce;
	public 				float 				m_MaxExplosionForce;
	public 				float 				m_MinExplosionTorque;
	public 				float 				m_MaxExplosionTorque;
	public 				GameObject 			m_FallingLimbs;
	public 				GameObject 			m_StandardLimbs;

	private				DistanceJoint2D		m_ExplodingObjectJoint;
	private				Rigidbody2D 		m_ExplodingObjectRigidBody;
	private				List<float> 		m_LegRotations;
	private 			Transform	 		m_ExplodingObjectTransform;
	private				Vector3				m_ExplodingObjectOffset;
	private				Vector3				m_InitialRotation;
	private				bool 				m_HasFallenOff 				= false;

	protected override void Awake()
	{
		// Runs before the inherited m_Transform and m_RigidBody are read below.
		base.Awake ();
		m_InitialRotation = m_Transform.localEulerAngles;

		m_LegRotations = new List<float> (m_Legs.Count);
		if (m_ExplodingObject)
		{
			// Rotation stays locked while the monkey holds its tethered object; the world-space
			// offset captured below lets OnEnable put the object back in the same place relative
			// to the monkey.
			m_RigidBody.fixedAngle				 	= true;
			m_ExplodingObjectRigidBody 				= m_ExplodingObject.rigidbody2D;

			m_ExplodingObjectJoint 					= GetComponent<DistanceJoint2D>();

			m_ExplodingObjectTransform 				= m_ExplodingObject.transform;
			m_ExplodingObjectOffset 				= m_ExplodingObjectTransform.position - transform.position;
			
			m_ExplodingObject.OnExploded			+= OnObjectExplosion;
		}
		else
		{
			m_RigidBody.fixedAngle					= false;
		}

		for (int loop = 0; loop < m_Legs.Count; ++loop)
		{
			// Rest angles are stored in the same order as m_Legs, so index i here matches leg i in
			// OnEnable and UpdateLegFlap.
			m_LegRotations.Add (m_Legs[loop].localEulerAngles.z);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		m_Transform.localPosition				= Vector3.zero;

		m_HasFallenOff = false;
		
		if (m_ExplodingObject)
		{
			m_ExplodingObject.gameObject.SetActive (true);

			m_ExplodingObjectTransform.position = m_Transform.position + m_ExplodingObjectOffset;
			m_ExplodingObjectJoint.enabled = true;
			
			m_ExplodingObjectRigidBody.fixedAngle = true;
			m_RigidBody.fixedAngle = true;
		}

		for (int loop = 0; loop < m_Legs.Count; ++loop)
		{
			m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop]);
		}

		m_MonkeyHead.m_FixHeadAngle				= true;
		m_Transform.localEulerAngles			= m_InitialRotation;

		m_RigidBody.velocity					= Vector2.zero;
		m_RigidBody.angularVelocity				= 0.0f;

		// Clearing Active makes any running UpdateLegFlap loop exit on its next frame.
		m_LegOscillator.Active = false;
		m_LegOscillator.Reset();

		if (m_FallingLimbs)
		{
			m_FallingLimbs.SetActive (false);
			m_StandardLimbs.SetActive(true);
		}
	}

	IEnumerator UpdateLegFlap()
	{
		while (m_LegOscillator.Active)
		{
			// Runs at half speed once in water; each leg's angle is its rest angle plus the shared
			// offset, so all legs swing together.
			m_LegOscillator.Update (Time.deltaTime * (HasHitWater ? 0.5f : 1.0f));
			for (int loop = 0; loop < m_Legs.Count; ++loop)
			{
				m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop] + m_LegOscillator.Offset);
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

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// Contact with its own tethered object, and any hit after the fall, are ignored, so the
		// sound, effect and achievement fire at most once per enable.
		if ((!m_ExplodingObject || collision.gameObject != m_ExplodingObject.gameObject) &&
		    !m_HasFallenOff)
		{
			if(collision.gameObject == GameController.SharedController.PlayerHorse.gameObject) {
				PopupTextManager.sm_PopupTextManager.SpawnText("SUCH SKILL!", false);
			}

			TriggerMonkeyFall ();

			float impactVelocity = 1.0f;
			// Impact strength is the contact-normal part of the relative velocity times mass:
			// normal (0,1), relative velocity (2,-5) and mass 2 give |-5| × 2 = 10; a disabled
			// collider falls back to 1.
			if (m_Collider.enabled)
			{
				impactVelocity = Mathf.Abs (Vector3.Dot (collision.contacts[0].normal, collision.relativeVelocity) * m_RigidBody.mass);
			}
			TriggerCollisionSound (impactVelocity);

			if(s_HitMarkerEffectIndex >= 0)
			{
				ParticleManager.SharedManager.TriggerEffect(s_HitMarkerEffectIndex, collision.contacts[0].point, Color.white, false, 0);
			}
			GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.HitRocketMonkey, 100.0f);
		}
	}

	private void OnObjectExplosion()
	{
		TriggerMonkeyFall ();

		// TriggerMonkeyFall runs first so rotation is no longer frozen when the torque is added;
		// the force always points up and to the right at 45 degrees.
		m_RigidBody.AddForce (new Vector2(1.0f, 1.0f) * Random.Range (m_MinExplosionForce, m_MaxExplosionForce));
		m_RigidBody.AddTorque (Random.Range (m_MinExplosionTorque, m_MaxExplosionTorque));
	}

	public void TriggerMonkeyFall()
	{
		if (!m_HasFallenOff)
		{
			if (m_FallingLimbs)
			{
				m_FallingLimbs.SetActive (true);
				m_StandardLimbs.SetActive(false);
			}

			m_RigidBody.fixedAngle					= false;
			m_MonkeyHead.m_FixHeadAngle				= false;
			m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
			gameObject.layer						= GameController.s_PhysicsObjectCollidedLayer;
			
			TriggerLegFlap ();
			
			m_HasFallenOff 							= true;

			if (m_ExplodingObject)
			{
				m_ExplodingObjectRigidBody.fixedAngle = false;
				m_ExplodingObjectJoint.enabled = false;
			}
		}
	}
}
