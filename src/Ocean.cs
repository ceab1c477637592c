/*
 * Plain data types for ocean simulation. OceanSineWaveDef holds the parameters of one sine wave.
 * OceanGridPoint holds one point's positions, its speed and its splash and wake heights. Reset
 * returns every one of those fields to zero, so a pooled point can be reused without stale values.
 * WakeSettings holds one wake's tuning values, tagged with a WakeType.
 */
using UnityEngine;

[System.Serializable]
public class OceanSineWaveDef
{
    public float m_Offset;
    public float m_Amplitude;
    public float m_Stretch;
    public float m_WaveSpeed;
}

public class OceanGridPoint
{
    public Vector2 m_Position = Vector2.zero;
    public Vector2 m_OriginalPosition = Vector2.zero;
	public Vector2 m_PositionWithoutWakeOrSplash = Vector2.zero;
    public Vector2 m_PositionWithoutWake = Vector2.zero;
    public float m_Speed;
	public float m_SplashHeight;
    public float m_WakeHeight;

	public void Reset()
	{
		m_Position = Vector2.zero;
		m_OriginalPosition = Vector2.zero;
		m_PositionWithoutWakeOrSplash = Vector2.zero;
		m_PositionWithoutWake = Vector2.zero;
		m_Speed = 0.0f;
		m_SplashHeight = 0.0f;
		m_WakeHeight = 0.0f;
	}
}

/// <summary>
/// What makes a wake; each value indexes OceanScript.m_WakeSettings.
/// </summary>
public enum WakeType
{
    Horse, Boat
}

[System.Serializable]
public class WakeSettings
{
    public WakeType type;
    public float position = 0.0f;
    public float invDistanceFromBody = 0.0f;
    public bool enabled = true;
    public float fallOffScalar = 1.0f;
    public float speedFactor = 1.0f;
    public float maxDistanceFromBody = 2.5f;
    public float fallOffFilterScalar = 1.0f;
}
