/*
 * Controls a monkey hanging from a distance joint, optionally chained to a second joint. Each
 * enable restores the hanging pose and gives a random left or right push. The monkey then falls in
 * one of two ways. If the player passes below and to its left within m_MineDropDistance, only the
 * joints are released. On its first collision event, the joints are released, the limbs swap, the
 * head is freed and the leg-flap coroutine starts. SwingingMonkey reads m_IsFalling to switch its
 * rope piece over to swinging.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SwingingMonkeyBody : PhysicsObject
{
	public				Vector2				m_AwakeForce;
	public				bool				m_IsFalling				= false;
	public				MonkeyHead			m_Head;
	public				DistanceJoint2D		m_ChildDistanceJoint;
	public				float				m_MineDropDistance;
	public 				GameObject			m_FallingLimbs;
	public 				GameObject 			m_StandardLimbs;
	public				List<Transform> 	m_Legs;
	public				Oscillator 			m_LegOscillator;

	private				List<float> 		m_LegRotations;
	private				DistanceJoint2D 	m_DistanceJoint;
	private				Vector3				m_OriginalPosition;
	private				bool 				m_HasDropped			= false;

	protected override void Awake()
	{
		base.Awake ();

		m_DistanceJoint 				= GetComponent<DistanceJoint2D>();
		m_OriginalPosition				= m_Transform.localPosition;

		m_LegRotations					= new List<float>(m_Legs.Count);
		OnCollisionEvent				+= OnMonkeyCollision;

		for (int loop = 0; loop < m_Legs.Count; ++loop)
		{
			m_LegRotations.Add (m_Legs[loop].localEulerAngles.z);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		m_Transform.localPosition		= m_OriginalPosition;

		m_DistanceJoint.enabled 		= true;
		if (m_ChildDistanceJoint)
		{
			m_ChildDistanceJoint.enabled 	= true;
		}
		
		Vector2 averForce = m_AwakeForce;
		// A coin flip on the sign of x: m_AwakeForce (5,2) becomes (5,2) or (-5,2), with y
		// unchanged.
		averForce.x *= Random.Range (0.0f, 1.0f) > 0.5f ? -1.0f : 1.0f;
		
		m_RigidBody.AddForce(averForce);
		
		m_IsFalling 					= false;
		m_HasDropped					= false;
		m_LegOscillator.Active = false;
		m_LegOscillator.Reset();

		if (m_FallingLimbs)
		{
			m_FallingLimbs.SetActive (false);
			m_StandardLimbs.SetActive(true);
		}

		for (int loop = 0; loop < m_Legs.Count; ++loop)
		{
			m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop]);
		}

		if (m_Head)
		{
			m_Head.m_FixHeadAngle			= true;
		}
	}

	protected override void Update()
	{
		base.Update ();

		// A drop distance of zero or less turns the drop check off; m_HasDropped limits it to one
		// drop per enable.
		if (!m_HasDropped && m_MineDropDistance > 0.0f)
		{
			Vector3 playerPos	= GameController.CurrentPlayerPosition;
			Vector3 monkeyPos	= m_Transform.position;

			float distance		= Vector3.SqrMagnitude(GameController.CurrentPlayerPosition - m_Transform.position);

			// Distances are compared squared: with m_MineDropDistance 4 the player must be under
			// 16 squared units away, as well as left of and below the monkey.
			if (playerPos.x < monkeyPos.x &&
			    playerPos.y < monkeyPos.y &&
			    distance < (m_MineDropDistance * m_MineDropDistance))
			{
				// Only the joints and drop flags are set here; limbs and head stay in their hanging
				// state.
				m_DistanceJoint.enabled		= false;
				if (m_ChildDistanceJoint)
				{
					m_ChildDistanceJoint.enabled	= false;
				}
				m_HasDropped				= true;
				
				m_IsFalling 				= true;
			}
		}
	}

	IEnumerator UpdateLegFlap()
	{
		while (m_LegOscillator.Active)
		{
			m_LegOscillator.Update (Time.deltaTime * (HasHitWater ? 0.5f : 1.0f));
			// Legs 0 and 1 swing both ways with the signed offset, while later legs add its
			// absolute value and so only bend one way from rest.
			for (int loop = 0; loop < m_Legs.Count && loop < m_LegRotations.Count; ++loop)
			{
				if (loop < 2)
				{
					m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop] + m_LegOscillator.Offset);
				}
				else
				{
					m_Legs[loop].localEulerAngles = new Vector3 (0.0f, 0.0f, m_LegRotations[loop] + Mathf.Abs(m_LegOscillator.Offset));
				}
			}

			yield return null;
		}
	}

	private void OnMonkeyCollision(PhysicsObject thisObject, GameObject otherObject, Vector2 position)
	{
		// After a mine drop m_IsFalling is already set, so a later collision leaves limbs, head
		// and legs as they were.
		if (!m_IsFalling)
		{
			if (m_FallingLimbs)
			{
				m_FallingLimbs.SetActive (true);
				m_StandardLimbs.SetActive(false);
			}

			if (m_DistanceJoint != null)
			{
				m_DistanceJoint.enabled 		= false;
			}
			
			if (m_ChildDistanceJoint)
			{
				m_ChildDistanceJoint.enabled 	= false;
			}


			TriggerLegFlap ();
			
			m_IsFalling = true;
			
			if (m_Head)
			{
				m_Head.SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
				m_Head.m_FixHeadAngle			= false;
			}
		}
	}

	public void TriggerLegFlap()
	{
		m_LegOscillator.Active = true;
		StartCoroutine("UpdateLegFlap");
	}
}
