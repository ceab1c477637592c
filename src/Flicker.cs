/*
 * Fades the shared material's _Alpha toward random targets, pausing a random time at each target
 * before picking the next. Because the material is shared, every renderer using it flickers
 * together.
 */
using System;
using UnityEngine;

public class Flicker : MonoBehaviour
{
	public float m_MinWait;
	public float m_MaxWait;
	
	public float m_MinAlpha;
	public float m_MaxAlpha;
	
	public float m_MinFadeSpeed;
	public float m_MaxFadeSpeed;
	
	Material m_Material;
	
	float m_WaitTime;
	float m_TargetAlpha;
	float m_Alpha;
	float m_FadeSpeed;
	
	private void Awake()
	{
		m_Material = renderer.sharedMaterial;
		m_Alpha = 1.0f;
	}
		
	void Update ()
	{
		if (m_WaitTime <= 0.0f) {
			m_WaitTime = UnityEngine.Random.Range(m_MinWait, m_MaxWait);
			m_TargetAlpha = UnityEngine.Random.Range(m_MinAlpha, m_MaxAlpha);
			m_FadeSpeed = UnityEngine.Random.Range(m_MinFadeSpeed, m_MaxFadeSpeed);
		}
		else {
			if(m_Alpha < m_TargetAlpha) {
				m_Alpha = Mathf.Min(m_Alpha + Time.deltaTime * m_FadeSpeed, m_TargetAlpha);
			}
			else if(m_Alpha > m_TargetAlpha) {
				m_Alpha = Mathf.Max(m_Alpha - Time.deltaTime * m_FadeSpeed, m_TargetAlpha);
			}
			else {
				// The wait counts down only once the target is reached. Fading from 1 toward 0.4
				// at speed 2 takes 0.3 seconds.
				m_WaitTime -= Time.deltaTime;
			}
		}
		
		m_Material.SetFloat("_Alpha", m_Alpha);
	}
}
