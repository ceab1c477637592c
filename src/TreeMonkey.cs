/*
 * Controls a monkey that may hold a bomb on a distance joint. On each enable a roll based on
 * difficulty decides whether the bomb stays in hand. A held bomb is thrown with a fixed force once
 * the player comes within m_BombThrowDistance, while ReleaseBomb swings the throwing arm. Any
 * collision event, or the held bomb exploding, runs TriggerMonkeyFall once per enable: it frees
 * rotation and head, shows hidden legs, swaps limbs, raises OnMonkeyFall and starts the leg-flap
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TreeMonkey : PhysicsObject 
{
	public delegate void TreeMonkeyEvent();

	public				MonkeyHead			m_MonkeyHead;
	public				Oscillator 			m_LegOscillator;
	public				List<Transform> 	m_Legs;
	public				ExplodeScript		m_ExplodingObject;
	public 				float 				m_MinExplosionForce;
	public 				float 				m_MaxExplosionForce;
	public 				float 				m_MinExplosionTorque;
	public 				float 				m_MaxExplosionTorque;
	public 				Vector2 			m_ThrowForce;
	public				bool				m_HideLegs				= true;
	public				float				m_BombThrowDistance		= 10.0f;
	public 				GameObject 			m_FallingLimbs;
	public 				GameObject 			m_StandardLimbs;

	private				DistanceJoint2D		m_ExplodingObjectJoint;
	private				Rigidbody2D 		m_ExplodingObjectRigidBody;
	private				List<float> 		m_LegRotations;
	private 			Transform	 		m_ExplodingObjectTransform;
	private				Vector3				m_ExplodingObjectOffset;
	private				Vector3				m_InitialRotation;
	private				bool 				m_HasThrownBomb			= false;
	private				bool 				m_HasFallen				= false;

	public				TreeMonkeyEvent		OnMonkeyFall;

	protected override void Awake()
	{
		base.Awake ();

		OnCollisionEvent += HandleCollisionEvent;

		m_InitialRotation = m_Transform.localEulerAngles;

		m_LegRotations = new List<float> (m_Legs.Count);
		if (m_ExplodingObject)
		{
			m_RigidBody.fixedAngle				 	= true;
			m_ExplodingObjectRigidBody 				= m_ExplodingObject.rigidbody2D;

			// The joint tethering the bomb is read from the bomb object, not from the monkey.
			m_ExplodingObjectJoint 					= m_ExplodingObject.GetComponent<DistanceJoint2D>();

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
			m_LegRotations.Add (m_Legs[loop].localEulerAngles.z);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		m_Transform.localPosition				= Vector3.zero;
		m_Transform.localEulerAngles			= m_InitialRotation;

		if (m_FallingLimbs)
		{
			m_FallingLimbs.SetActive (false);
			m_StandardLimbs.SetActive(true);
		}
		
		if (m_ExplodingObject)
		{
			m_ExplodingObject.transform.position = m_Transform.position + m_ExplodingObjectOffset;
			m_ExplodingObjectJoint.enabled = true;
			
			m_ExplodingObjectRigidBody.fixedAngle = true;
		}

		for (int loop = 0; loop < m_Legs.Count; ++loop)
		{
			// Legs go back to rest first so the 50-degree arm turn below starts from the rest
			// angle on each enable instead of adding up.
			m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop]);
		}

		m_MonkeyHead.m_FixHeadAngle				= true;

		m_RigidBody.velocity					= Vector2.zero;
		m_RigidBody.angularVelocity				= 0.0f;

		m_LegOscillator.Active = false;
		m_LegOscillator.Reset();

		m_HasThrownBomb							= false;
		m_HasFallen								= false;

		// Needs at least four legs; legs 2 and 3 stay hidden until TriggerMonkeyFall shows them.
		if(m_HideLegs)
		{
			m_Legs[2].gameObject.SetActive(false);
			m_Legs[3].gameObject.SetActive(false);
		}

		if (m_ExplodingObject && GameController.SharedController != null)
		{
			float explodeChance = 0.0f;
			switch(GameController.SharedController.CurrentDifficulty)
			{
			case GameController.DifficultyType.Easy:
				explodeChance = 0.0f;
				break;
			case GameController.DifficultyType.Normal:
				explodeChance = 0.2f;
				break;
			case GameController.DifficultyType.Hard:
				explodeChance = 0.4f;
				break;
			default:
				explodeChance = 0.6f;
				break;
			}

			// The monkey keeps its bomb only when the roll is below the chance: on Normal (0.2) a
			// roll of 0.5 sends the bomb away, and on Easy (0.0) every roll does. A sent-away bomb
			// is unjointed and parked 100 units below, and m_HasThrownBomb stops both the throw in
			// Update and the fall in OnObjectExplosion.
			if(Random.Range(0.0f, 1.0f) >= explodeChance)
			{
				m_HasThrownBomb = true;
				m_ExplodingObjectJoint.enabled = false;
				m_ExplodingObject.transform.position = m_Transform.position + m_ExplodingObjectOffset + new Vector3(0.0f, -100.0f, 0.0f);
			}
		}

		// Rotate the arm holding the bomb
		if(m_ExplodingObject != null && !m_HasThrownBomb)
		{
			m_Legs[1].localEulerAngles = m_Legs[1].localEulerAngles + new Vector3(0.0f, 0.0f, 50.0f);
		}
	}

	protected override void Update()
	{
		base.Update ();

		// Throws only while the bomb is still held and jointed and the monkey is still up;
		// checking the joint keeps a bomb already freed by a fall from being thrown.
		if (!m_HasThrownBomb && m_ExplodingObject != null && !m_HasFallen && m_ExplodingObjectJoint.enabled)
		{
			Vector3 playerPos = GameController.CurrentPlayerPosition;
			Vector3 monkeyPos = m_Transform.position;

			// Drop the bomb if the player is close enough
			if(Vector3.SqrMagnitude (playerPos - monkeyPos) < (m_BombThrowDistance * m_BombThrowDistance))
			{
				m_ExplodingObjectJoint.enabled = false;
				// Velocity is cleared first so the throw force acts from rest and gives the same
				// throw whatever the bomb was doing.
				m_ExplodingObjectRigidBody.velocity = Vector2.zero;
				m_ExplodingObjectRigidBody.angularVelocity = 0.0f;
				m_ExplodingObjectRigidBody.AddForce(m_ThrowForce);
				
				m_ExplodingObject.SetThrowTime();

				m_HasThrownBomb = true;
				
				StartCoroutine("ReleaseBomb");
			}
		}
	}

	IEnumerator ReleaseBomb ()
	{
		float bombReleaseFactor = 0.0f;
		float angle = 0.0f;

		while(bombReleaseFactor < 1.0f)
		{
			// Lasts about a third of a second: the factor grows by 3 per second, and the arm angle
			// rises to 90 at factor 0.5 and goes back toward 0 at 1.
			bombReleaseFactor += Time.deltaTime * 3.0f;

			angle = 90.0f * Mathf.Sin(bombReleaseFactor * Mathf.PI);

			m_Legs[1].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[0] - angle);
			
			yield return null;
		}
	}

	IEnumerator UpdateLegFlap()
	{
		while (m_LegOscillator.Active)
		{
			// Some pieces aren't there for original fleeing monkeys
			int startIndex = m_Legs.Count > 4 ? 4 : 0;

			// With more than four legs the flap uses legs from index 4 on. The first two take
			// opposite signed offsets and the next two opposite absolute ones, so an offset of -10
			// gives -10, +10, -10 and +10 degrees from rest in turn.
			m_LegOscillator.Update (Time.deltaTime * (HasHitWater ? 0.5f : 1.0f));

			m_Legs[startIndex].localEulerAngles		= new Vector3 (0.0f, 0.0f, m_LegRotations[startIndex] + m_LegOscillator.Offset);
			m_Legs[startIndex + 1].localEulerAngles	= new Vector3 (0.0f, 0.0f, m_LegRotations[startIndex + 1] - m_LegOscillator.Offset);
			
			if (m_Legs.Count > 2)
			{
				m_Legs[startIndex + 2].localEulerAngles	= new Vector3 (0.0f, 0.0f, m_LegRotations[startIndex + 2] - Mathf.Abs (m_LegOscillator.Offset));
				m_Legs[startIndex + 3].localEulerAngles	= new Vector3 (0.0f, 0.0f, m_LegRotations[startIndex + 3] + Mathf.Abs (m_LegOscillator.Offset));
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

	public override void HandleCollisionEvent(PhysicsObject physicsObject, GameObject otherObject, Vector2 position)
	{
	    // Every collision event starts the fall; TriggerMonkeyFall ignores repeats, but a hit
	    // marker is still spawned on each event.
	    TriggerMonkeyFall ();

		if(PhysicsObject.s_HitMarkerEffectIndex >= 0)
		{
			ParticleManager.SharedManager.TriggerEffect(s_HitMarkerEffectIndex, position, Color.white, false, 0);
		}
	}

	private void OnObjectExplosion()
	{
		// Only a bomb still held can knock the monkey off; a thrown bomb's explosion does nothing
		// here.
		if(!m_HasThrownBomb)
		{
			TriggerMonkeyFall ();
		
			m_RigidBody.AddForce (new Vector2(1.0f, 1.0f) * Random.Range (m_MinExplosionForce, m_MaxExplosionForce));
			m_RigidBody.AddTorque (Random.Range (m_MinExplosionTorque, m_MaxExplosionTorque));

			if(SendDetachRequest != null)
			{
				SendDetachRequest();
			}
		}
	}

	public void TriggerMonkeyFall()
	{

		if (!m_HasFallen)
		{
			m_RigidBody.fixedAngle					= false;
			m_MonkeyHead.m_FixHeadAngle				= false;
			m_MonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
			gameObject.layer						= GameController.s_PhysicsObjectCollidedLayer;

			TriggerLegFlap ();

			// TreeMonkeyLayerSwapper listens here to move its renderer to the monkey's sorting
			// layer.
			if (OnMonkeyFall != null)
			{
				OnMonkeyFall();
			}

			// Reveal front legs if they were originally hidden (for Leaf Monkeys)
			if(m_HideLegs)
			{
				m_Legs[2].gameObject.SetActive(true);
				m_Legs[3].gameObject.SetActive(true);
			}
			
			if (m_ExplodingObject)
			{
				m_ExplodingObjectRigidBody.fixedAngle = false;
				m_ExplodingObjectJoint.enabled = false;
			}
			
			if (m_FallingLimbs)
			{
				m_FallingLimbs.SetActive (true);
				m_StandardLimbs.SetActive(false);
			}

			m_HasFallen = true;
		}
	}
}
