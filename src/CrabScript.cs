/*
 * Animates a crab each frame. A timer periodically picks a new random speed with alternating sign.
 * One oscillator bobs the two legs in opposite directions. A second oscillator snaps the claws
 * while the crab has been hit or the player is within snap distance, and both claws turn to line
 * up with the player. Awake needs children named "Claw Bottom" and "Claw Top" under each claw, and
 * caches the rest leg positions that each frame's offset is added to.
 */
using UnityEngine;

public class CrabScript : MonoBehaviour 
{
	public				Transform 		m_LegLeft;
	public				Transform 		m_LegRight;
	public				Transform 		m_ClawLeft;
	public				Transform 		m_ClawRight;
	public				float 			m_MinMovementSpeed;
	public				float 			m_MaxMovementSpeed;
	public				float 			m_MovementTime;
	public				float 			m_SnapDistance;

	private				Transform		m_ClawLeftBottom;
	private				Transform		m_ClawLeftTop;
	private				Transform		m_ClawRightBottom;
	private				Transform		m_ClawRightTop;
	private				Transform 		m_Transform;
	private				Vector3			m_InitialLegLeftPosition;
	private				Vector3			m_InitialLegRightPosition;

	public				float			m_MovementSpeed;
	private 			float			m_Timer;
	private 			bool			m_MoveLeft				= false;

	private				PhysicsObject 	m_PhysicsObject;

	public				Oscillator 		m_LegOscillator 		= new Oscillator ();
	public				Oscillator 		m_ClawOscillator 		= new Oscillator ();

	private void Awake()
	{
		m_PhysicsObject 				= GetComponent<PhysicsObject>();

		m_InitialLegLeftPosition 		= m_LegLeft.localPosition;
		m_InitialLegRightPosition 		= m_LegRight.localPosition;

		m_ClawLeftBottom				= m_ClawLeft.FindChild("Claw Bottom");
		m_ClawLeftTop					= m_ClawLeft.FindChild("Claw Top");

		m_ClawRightBottom				= m_ClawRight.FindChild("Claw Bottom");
		m_ClawRightTop					= m_ClawRight.FindChild("Claw Top");

		m_Transform						= transform;
	}

	private void Update()
	{
		m_Timer 						+= Time.deltaTime;
		
		// Every m_MovementTime seconds a new speed is drawn; the sign is applied before m_MoveLeft
		// flips, so the first draw is positive and later ones alternate.
		if (m_Timer > m_MovementTime)
		{
			m_MovementSpeed				= Random.Range(m_MinMovementSpeed, m_MaxMovementSpeed);

			if (m_MoveLeft)
			{
				m_MovementSpeed			*= -1.0f;
			}

			m_MoveLeft 					= !m_MoveLeft;
			
			m_Timer 					= 0.0f;
		}
		
		float OscAmp = 1.0f;
		// Water halves the time step fed to the leg oscillator, so the legs move at half pace.
		if (m_PhysicsObject.HasHitWater)
		{
			OscAmp = 0.5f;
		}

		m_LegOscillator.Update (Time.deltaTime * OscAmp);

		m_LegLeft.localPosition			= m_InitialLegLeftPosition + new Vector3 (0.0f, m_LegOscillator.Offset, 0.0f);
		m_LegRight.localPosition		= m_InitialLegRightPosition + new Vector3 (0.0f, m_LegOscillator.Offset * -1.0f, 0.0f);

		// Distances are compared squared: with m_SnapDistance 3 the player must be under 9 squared
		// units away.
		m_ClawOscillator.Active			= (m_PhysicsObject.HasBeenHit || Vector3.SqrMagnitude(GameController.CurrentPlayerPosition - m_Transform.position) < (m_SnapDistance * m_SnapDistance));
		m_ClawOscillator.Update  (Time.deltaTime);

		m_ClawLeftTop.localEulerAngles = m_ClawRightTop.localEulerAngles = new Vector3 (0, 0, m_ClawOscillator.Offset);
		m_ClawLeftBottom.localEulerAngles = m_ClawRightBottom.localEulerAngles = new Vector3 (0, 0, -m_ClawOscillator.Offset);

		Vector3 p				= GameController.CurrentPlayerPosition;
		    p					= m_ClawLeft.position - p;

		float Angle				= Mathf.Atan2 (p.y, p.x) * Mathf.Rad2Deg;

		m_ClawLeft.rotation		= m_ClawRight.rotation = Quaternion.AngleAxis (Angle, Vector3.forward);
	}
}
