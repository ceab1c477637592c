/*
 * Plays this object's AudioSource without stopping, pans it by the object's x position and lowers
 * its volume with distance from the centre, using the game controller's pan values. The volume is
 * worked out again every frame from the SFX setting and m_InstanceVolume, and it drops to zero
 * while the game is paused.
 */
using UnityEngine;

//-----------------------------------------------------------------
public class PannedVolumeSound : MonoBehaviour
{
	private AudioSource m_AudioSource;
	private Transform m_Transform;

	public float m_VolumeRangeScale = 1f;

	public float m_InstanceVolume = 1f;

	//---------------------------------------------------
	void Awake()
	{
		m_AudioSource = GetComponent<AudioSource>(); 
		m_Transform = transform;
	}

	//---------------------------------------------------
	void OnEnable()
	{
		// Playback starts silent, and Update sets the real volume on the next frame.
		m_AudioSource.Play();
		m_AudioSource.volume = 0f;
	}
	
	//---------------------------------------------------
	void Update()
	{
		float targetPan = GameController.SharedController.CalculateSoundPan(m_Transform.position.x);
		float unclampedPan = GameController.SharedController.CalculateUnClampedSoundPan(m_Transform.position.x);

		// The distance fade is 1 minus |unclamped pan| / m_VolumeRangeScale, clamped to 0..1. For
		// example, a pan of 0.5 with a scale of 2 gives 0.75. At |pan| >= scale the sound is
		// silent. SFXManager sets the waterfall's scale to 2 on character select.
		float rangeModifier = 1f-Mathf.Clamp01(Mathf.Abs(unclampedPan) / m_VolumeRangeScale);
		rangeModifier *= SFXManager.SharedManager.SFXVolume * m_InstanceVolume;

		if(GameController.IsPaused)
		{
			rangeModifier *= 0f;
		}

		m_AudioSource.volume = rangeModifier;		
		m_AudioSource.pan = targetPan;
	}
}
