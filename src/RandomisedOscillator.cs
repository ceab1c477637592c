/*
 * Oscillator whose Randomise hook draws speed, scale and duration uniformly from the inspector
 * ranges on the first Update after Reset. The defaults keep speed and scale at 1 and duration at
 * -1, which means no fade.
 */
using UnityEngine;

[System.Serializable]
public class RandomisedOscillator : Oscillator
{
	
	[System.Serializable]
	public class RandomisationParameters
	{
		public float	m_MinSpeed = 1.0f;
		public float	m_MaxSpeed = 1.0f;
		public float	m_MinScale = 1.0f;
		public float	m_MaxScale = 1.0f;
		public float	m_MinDuration = -1.0f;
		public float	m_MaxDuration = -1.0f;		
	}	
	
	public RandomisationParameters m_RandomisationParameters = new RandomisationParameters();			
	
	
	public override void Randomise()
	{
		m_Speed = Random.Range(m_RandomisationParameters.m_MinSpeed, m_RandomisationParameters.m_MaxSpeed) ;
		m_Scale = Random.Range(m_RandomisationParameters.m_MinScale, m_RandomisationParameters.m_MaxScale);
		// Leaving both bounds negative keeps the result negative, so the oscillator never fades
		// out.
		m_Duration = Random.Range(m_RandomisationParameters.m_MinDuration, m_RandomisationParameters.m_MaxDuration);			
	}	
}
