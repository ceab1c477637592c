/*
 * Distance constraint between two point masses: Init splits each correction between the two ends
 * by inverse mass, and Solve pulls the ends toward the resting distance, marking the link invalid
 * once it stretches past the tear threshold.
 */
using UnityEngine;
using System;

public class Link
{
	public PointMass m_Point1;
	public PointMass m_Point2;
	public float m_RestingDistance;
	public bool m_IsValid          = true;
	
	private float m_Stiffness;
	private float m_TearSensitivity;
	private float m_ScalarP1;
	private float m_ScalarP2;

	//-------------------------
	public void Init(PointMass p1, PointMass p2, float restingDist, float stiffness, float tearSensitivity)
	//-------------------------
	{
		m_Point1           = p1;
		m_Point2           = p2;
		m_RestingDistance  = restingDist;
		m_Stiffness        = stiffness;
		m_TearSensitivity  = tearSensitivity;
		
		m_IsValid          = true;

		// pre-calc some of these values for a speed increase later
		float invM1    = m_Point1.m_InvMass;
		float invM2    = m_Point2.m_InvMass;
		// Example: equal masses give invM1 equal to invM2, so with stiffness 1 each end takes 0.5
		// of the correction; the lighter end takes the larger share.
		m_ScalarP1     = (invM1 / (invM1 + invM2)) * m_Stiffness;
		m_ScalarP2     = m_Stiffness - m_ScalarP1;
	}

	//------------------
	public void Solve()
	//------------------
	{
		Vector2 p1 = m_Point1.m_Pos;
		Vector2 p2 = m_Point2.m_Pos;

		float diffX         = p1.x - p2.x;
		float diffY         = p1.y - p2.y;
		float currentDist   = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
		// A positive value means the link is too short and the points are pushed apart; a negative
		// value pulls them together.
		float correctionPcnt = (m_RestingDistance - currentDist) / currentDist;

		// Tearing is off when the sensitivity is zero or negative; a link that tears here still
		// applies this correction and is only skipped by later SolveConstraints calls.
		if(currentDist > m_TearSensitivity && m_TearSensitivity > 0)
			m_IsValid = false;

		p1.x += (diffX * m_ScalarP1) * correctionPcnt;
		p1.y += (diffY * m_ScalarP1) * correctionPcnt;
		p2.x -= (diffX * m_ScalarP2) * correctionPcnt;
		p2.y -= (diffY * m_ScalarP2) * correctionPcnt;
		
		m_Point1.m_Pos = p1;
		m_Point2.m_Pos = p2;
	}
}
