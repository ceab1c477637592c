/// <summary>
/// Randomized sound.
/// Handles playing sound effects with randomized properties such as pitch
/// and volume.
/// </summary>

using UnityEngine;

//--------------------------------------
public class RandomizedSound : MonoBehaviour
{
	/// <summary>
	/// Play picks one of these clips at random on each call.
	/// </summary>
	public AudioClip[] m_AudioClips;
	
	public float m_RandomVolumeRangeMin = 1f;			// Controls randomized range.
	public float m_RandomVolumeRangeMax = 1f;
	
	public float m_RandomPitchRangeMin = 1f;			// Controls randomized range.
	public float m_RandomPitchRangeMax = 1f;
	
	public float m_GlobalVolumeScale = 1f;				// Change this to affect all volume levels.
	
	public bool m_IsLoop = false;
	public bool m_DebugLog = false;
	
	private float m_LastPlayTime = 0f;
	/// <summary>
	/// When above zero, calls to Play within this many seconds of the last successful play return
	/// null. The default of -1 turns the limit off.
	/// </summary>
	public float m_MinRetriggerTime = -1f;

	private AudioSource m_PrevSource = null;
	/// <summary>
	/// Starts at -1 so the first pick can never match it.
	/// </summary>
	private int m_PrevIndex = -1;

	//--------------------------------------
	public void Awake()
	{
		Initialise();
	}

	//--------------------------------------
	public void Initialise()
	{

	}

	//--------------------------------------
	public void Stop()
	{
		if(m_PrevSource)
		{
			m_PrevSource.Stop();
			m_PrevSource = null;
		}
	}

	//--------------------------------------
	public AudioSourceInfo Play(float volumeScale, float pan = 0f, MonoBehaviour parentObject = null)
	{
		if(m_MinRetriggerTime > 0f && Time.time - m_LastPlayTime < m_MinRetriggerTime)
		{
			return null;
		}

		// The int overload of Random.Range excludes the maximum, so the index is in [0, Length).
		int index = Random.Range(0, m_AudioClips.Length);

		// Stepping to the next clip avoids an immediate repeat. For example, with 3 clips, a
		// previous index of 2 and a roll of 2, the index becomes 0. With a single clip, (0+1)%1 is
		// 0, so that clip repeats.
		if(index == m_PrevIndex)
		{
			index = (index + 1) % m_AudioClips.Length;
		}

		// Volume is the caller's scale times a random factor in the volume range times
		// m_GlobalVolumeScale. For example, 0.8 × 0.9 × 1 gives 0.72. Pitch is drawn from its own
		// range.
		AudioSourceInfo returnValue = SFXManager.SharedManager.PlayOneShot(
			m_AudioClips[index], 
			volumeScale * Random.Range(m_RandomVolumeRangeMin, m_RandomVolumeRangeMax) * m_GlobalVolumeScale,
			Random.Range(m_RandomPitchRangeMin, m_RandomPitchRangeMax),
			pan,
			m_IsLoop);
		
		// Null means the manager had no free pooled source. In that case the previous index and
		// last play time stay unchanged, so the retrigger window is not restarted.
		if(returnValue != null)
		{
			returnValue.m_ParentBehaviour = parentObject;
			
			// Kept so that Stop can halt the most recent playback.
			m_PrevSource = returnValue.m_AudioSource;
			m_PrevIndex = index;

			m_LastPlayTime = Time.time;

			if(m_DebugLog)
			{
				Debug.Log(m_AudioClips[index].name);
			}
		}

		return returnValue;
	}
}
