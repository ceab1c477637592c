/*
 * Verlet-integrated 2D point: UpdatePhysics adds gravity, takes velocity from the previous
 * position, damps it, steps forward and clears the acceleration. SolveConstraints runs the valid
 * links, an optional pull toward the start position, then pinning, so a pinned point always ends
 * at its pin. A point holds at most MAX_LINKS links; a third AttachTo throws
 * IndexOutOfRangeException.
 */
using UnityEngine;


/*
	Verlet Integration
*/
public class PointMass
{
	public Vector2 m_Pos;
	public float m_InvMass;
	
	private Vector2 m_OriginalPos;
	private Vector2 m_PrevPos;

	private float m_Gravity        = -980;
	private float m_AccX           = 0f;
	private float m_AccY           = 0f;
	private float m_Mass;
	private float m_SpringStiffness;
	
	private Link[] m_Links         = new Link[MAX_LINKS];
	private int m_NumLinks         = 0;

	private Vector2 m_PinPos       = Vector2.zero;
	private bool m_Pinned          = false;
	private bool m_SpringEnabled   = false;

	private static int MAX_LINKS   = 2;

	//------------------------------------------------
	public void Init(Vector2 pos, float mass)
	//------------------------------------------------
	{
		m_Pos         = pos;
		m_PrevPos     = pos;
		m_OriginalPos = pos;
		
		m_Mass        = mass;
		m_InvMass     = 1f / m_Mass;
	}

	//-------------------------------------
	public void UpdatePhysics(float timeStep)
	//-------------------------------------
	{
		// Gravity is multiplied by mass before going into acceleration, so with mass 1 the y
		// acceleration is -980.
		ApplyForce(0, m_Gravity * m_Mass);

		// Velocity is implied by the last step's displacement, which is why AddForce can change it
		// by shifting the previous position.
		float velX = m_Pos.x - m_PrevPos.x;
		float velY = m_Pos.y - m_PrevPos.y;

		// Eg. air resistance, adjust speed x% per time step:
		velX *= 0.99f;
		velY *= 0.99f;

		// Example: timeStep 0.016 gives 0.000256, so gravity with mass 1 moves y by about -0.125
		// per step.
		float timeStepSqr = timeStep * timeStep;

		Vector2 newPos      = new Vector2();
		newPos.x            = m_Pos.x + velX + 0.5f * m_AccX * timeStepSqr;
		newPos.y            = m_Pos.y + velY + 0.5f * m_AccY * timeStepSqr;

		m_PrevPos           = m_Pos;
		m_Pos               = newPos;

		// Acceleration is used once per step and then cleared.
		m_AccX              = 0;
		m_AccY              = 0;
	}

	//------------------------------
	public void SolveConstraints()
	//------------------------------
	{
		for (int i = 0; i < m_NumLinks; i++)
		{
			if(m_Links[i].m_IsValid) 
				m_Links[i].Solve();
		}


		if(m_SpringEnabled)
		{
			// Moves the point m_SpringStiffness of the way back toward its starting position.
			Vector2 lineToOriginal = m_OriginalPos - m_Pos;
			lineToOriginal *= m_SpringStiffness;
			m_Pos = lineToOriginal + m_Pos;
		}

		// If pinned, ensure it stays where it should
		if (m_Pinned)
		{
			m_Pos = m_PinPos;
		}
	}

	//---------------------------------
	public void AttachTo(PointMass point, float restingDist, float stiffness, float tearSensitivity)
	//---------------------------------
	{
		Link link = new Link();
		link.Init(this, point, restingDist, stiffness, tearSensitivity);
		
		m_Links[m_NumLinks] = link;
		m_NumLinks++;
	}

	//-------------------------------
	public void AddForce(Vector2 force)
	//-------------------------------
	{
		// Reduce amount we travel every frame is the equivelent of adding a force
		m_PrevPos = m_PrevPos - force;
	}

	//-------------------------------------
	private void ApplyForce(float fX, float fY)
	//-------------------------------------
	{
		m_AccX += fX;
		m_AccY += fY;
	}

	//-----------------------------
	public void PinTo(Vector2 pos)
	//-----------------------------
	{
		// Only records the pin; the point snaps to it at the end of each SolveConstraints.
		m_Pinned = true;
		m_PinPos = pos;
	}
}
