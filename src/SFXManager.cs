/// <summary>
/// SFXManager
/// Singleton that handles the playing of sound effects.
/// </summary>

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//------------------------------------------------------------------------
public class AudioSourceInfo
{
	/// <summary>
	/// A pooled entry. The AudioSource and transform belong to a child object made in
	/// SFXManager.Awake, which moves between the free and active parent objects as the entry is
	/// lent out and returned.
	/// </summary>
	public AudioSource m_AudioSource;
	public Transform m_Transform;
	/// <summary>
	/// Cleared on each loan. When set, Update sends this behaviour an OnSoundFinished message with
	/// the entry once playback stops; a receiver is not required.
	/// </summary>
	public MonoBehaviour m_ParentBehaviour;
}

//------------------------------------------------------------------------
public class SFXManager : MonoBehaviour
{
	/// <summary>
	/// The single instance, set in Awake. SharedManager returns null before that, and a later
	/// instance's Awake replaces it.
	/// </summary>
	static SFXManager sm_SFXManager;

	public RandomizedSound m_JumpSound;
	public AudioSource 	m_RunLandSound;
	public AudioSource	m_GallopLandSound;
	public AudioSource 	m_RunWaterSound;
	public AudioSource	m_GallopWaterSound;
	public AudioSource 	m_ChestOpenSound;
	public AudioSource 	m_OnDeadSound;
	public AudioSource	m_InGameMusic;
	public AudioSource 	m_MenuMusic;
	public AudioSource 	m_InGameAmbience;
	public AudioSource	m_IntroStream;
	public AudioLowPassFilter 	m_MusicLowPassFilter;
	public AudioLowPassFilter 	m_MenuMusicLowPassFilter;

	public float m_MusicCutoffFreq = 3000f;
	/// <summary>
	/// Extra multipliers for the land and water footstep loops, applied in Update.
	/// </summary>
	public float m_LandSurfaceVolume = 1f;
	public float m_WaterSurfaceVolume = 1f;
	public float m_MusicVolumeScale = 1f;

	public RandomizedSound m_CoinCollect;

	public RandomizedSound m_SplashSmall;
	public RandomizedSound m_SplashMedium;

	public RandomizedSound m_WheelSpinSound;
	
	public RandomizedSound m_SignWobble;
	
	public RandomizedSound m_BuoyHit;

	public RandomizedSound m_CannonSound;
	public RandomizedSound m_ExplosionSound;
	public RandomizedSound m_HorseHit;
	public RandomizedSound m_HoverSound;

	public RandomizedSound m_BushRustleSound;

	public RandomizedSound m_BalloonPopSound;

	public RandomizedSound m_CoconutCollisionSound;
	public RandomizedSound m_BirdCollisionSound;

	public RandomizedSound m_WoodACollisionSound;
	public RandomizedSound m_WoodBCollisionSound;
	public RandomizedSound m_WoodCCollisionSound;

	public RandomizedSound m_BounceSound;

	public RandomizedSound m_MonkeyHitShort;
	public RandomizedSound m_MonkeyHitLong;
	public RandomizedSound m_MonkeyLaugh;

	public RandomizedSound m_ShopPurchaseSound;

	public RandomizedSound m_HorseDeathMale;
	public RandomizedSound m_HorseDeathFemale;

	public RandomizedSound m_HorseFireLoop;
	public RandomizedSound m_HorseFireExtinguish;

	public RandomizedSound m_DeadStart;

	public RandomizedSound m_MagnetLoop;

	public RandomizedSound m_HorseInflateStart;
	public RandomizedSound m_HorseInflateStop;

	public AudioSource m_RocketStartSound;
	public AudioSource m_RocketLoopSound;

	public AudioSource m_MenuClick;
	public AudioSource m_MenuError;
	public AudioSource m_RewardSound;
	public AudioSource m_GameOverSound;
	public AudioSource m_MenuTransition;

	public PannedVolumeSound m_SeahorseCoveWaterfall;
	
	/// <summary>
	/// Empty parent objects that group the pooled children. A child's parent shows whether its
	/// entry is free or in use.
	/// </summary>
	private Transform m_FreeSourceParent;
	private Transform m_ActiveSourceParent;
	
	/// <summary>
	/// Number of pooled sources built in Awake. Once all of them are in use, PlayOneShot returns
	/// null and the sound is dropped.
	/// </summary>
	public int m_PoolSize = 10;
	
	public List<string> playing = new List<string>();

	public bool m_ShowDebugMixer = false;
	public bool m_ShowPlaying = false;

	/// <summary>
	/// Each pooled entry is in exactly one of these two collections. RequestAudioSource moves it to
	/// the playing list, and Update moves it back once it stops.
	/// </summary>
	private Queue<AudioSourceInfo> m_FreeAudioSources = new Queue<AudioSourceInfo>();
	private LinkedList<AudioSourceInfo> m_PlayingSources = new LinkedList<AudioSourceInfo>();
	
	public string compiledList = string.Empty;
	
	private bool m_WasEngineOn = false;

	private GameController.GameState m_PrevGameState = GameController.GameState.Max;

	private float m_MusicVolume = 1f;
	private float m_SFXVolume = 1f;
	/// <summary>
	/// 1 normally and 0 while paused. It is worked out again at the start of each Update and
	/// multiplies loop volumes, caps and PlaySFX.
	/// </summary>
	private float m_PauseVolume = 1f;
	/// <summary>
	/// Base volumes copied from the inspector in Awake. Playback multiplies them by the SFX
	/// setting, so repeated plays never compound the change.
	/// </summary>
	private float m_ChestOpenSoundVolume = 1f;
	private float m_IntroStreamVolume = 1f;
	private float m_OnDeadSoundVolume = 1f;
	private float m_DefaultMenuClickVolume = 1f;
	private float m_DefaultMenuErrorVolume = 1f;
	/// <summary>
	/// Set once the intro fade has begun, so that entering character select stops the intro stream
	/// that StopAllCoroutines would otherwise leave part-faded.
	/// </summary>
	private bool m_IntroStreamFading = false;


	/// <summary>
	/// Mix levels from 0 to 1 for the four footstep loops, before global scaling: 0 run land, 1
	/// gallop land, 2 run water, 3 gallop water. They are stored apart from AudioSource.volume so
	/// the fade carries on when the global multiplier jumps.
	/// </summary>
	private float[] m_LoopVolumes = new float[4];

	//------------------------------------------------------------------------
	public static SFXManager SharedManager
	{
		get
		{
			return sm_SFXManager;
		}
	}

	//------------------------------------------------------------------------
	public float SFXVolume
	{
		get 
		{
			return m_SFXVolume;
		}
	}

	//------------------------------------------------------------------------
	void Awake()
	{
		sm_SFXManager = this;
		// GameController.SharedController must already exist when this Awake runs.
		GameController.SharedController.OnGameStateChanged += OnGameStateChanged;
		// Volumes are stored as whole percentages with a default of 100. For example, 75 becomes
		// 0.75; the float divisor keeps the division from rounding to an integer.
		m_SFXVolume = PlayerPrefs.GetInt("sfxVolume", 100) / 100.0f;
		m_MusicVolume = PlayerPrefs.GetInt("musicVolume", 100) / 100.0f;

		// Base levels are read here, before any code in this class changes these sources' volumes.
		m_DefaultMenuClickVolume = m_MenuClick.volume;
		m_DefaultMenuErrorVolume = m_MenuError.volume;
		m_ChestOpenSoundVolume = m_ChestOpenSound.volume;
		m_IntroStreamVolume = m_IntroStream.volume;
		m_OnDeadSoundVolume = m_OnDeadSound.volume;

		// Ambience fades in at startup by 0.2 per second. From 0 with an SFX volume of 1, that
		// takes 5 seconds.
		StartCoroutine("FadeInAmbience", 0.2f);

		// Paused so that neither track is heard until game code starts it.
		m_IntroStream.Pause();
		m_InGameMusic.Pause();

		GameObject freeSourceParentObject = new GameObject("Free sources");
		m_FreeSourceParent = freeSourceParentObject.transform;
		m_FreeSourceParent.parent = transform;

		GameObject activeSourceParentObject = new GameObject("Active sources");
		m_ActiveSourceParent = activeSourceParentObject.transform;
		m_ActiveSourceParent.parent = transform;

		// Each pooled child gets one AudioSource and starts in the free queue under the free
		// parent.
		for(int i = 0;i<m_PoolSize;++i)
		{
			GameObject audioSourceObject = new GameObject();
			audioSourceObject.transform.parent = m_FreeSourceParent;

			AudioSourceInfo newSource = new AudioSourceInfo();
			newSource.m_Transform = audioSourceObject.transform;
			newSource.m_AudioSource = audioSourceObject.AddComponent<AudioSource>();

			m_FreeAudioSources.Enqueue(newSource);
		}		
	}

	//------------------------------------------------------------------------
	public void SetSFXVolume(float volume)
	{
		// Lasts only until the next game-state change, which reloads both volumes from
		// PlayerPrefs.
		m_SFXVolume = volume;
	}

	//------------------------------------------------------------------------
	public void SetMusicVolume(float volume)
	{
		m_MusicVolume = volume;
	}

	//------------------------------------------------------------------------
	public void PlayRocketAttachSound()
	{
		m_RocketStartSound.volume = m_SFXVolume;
		m_RocketStartSound.Play();
	}

	//------------------------------------------------------------------------
	public void PlayRocketPowerupSound()
	{
		// Started by name. The StopAllCoroutines calls in OnGameStateChanged end it too.
		StartCoroutine("RocketPowerupSequence");
	}

	//------------------------------------------------------------------------
	public AudioSourceInfo RequestAudioSource()
	{
		// Lends the oldest free entry, puts it at the front of the playing list and under the
		// active parent, and clears its previous owner. Returns null when the pool is empty.
		if(m_FreeAudioSources.Count > 0)
		{
			AudioSourceInfo newAudioSourceInfo = m_FreeAudioSources.Dequeue();
			m_PlayingSources.AddFirst(newAudioSourceInfo);

			newAudioSourceInfo.m_Transform.parent = m_ActiveSourceParent;
			newAudioSourceInfo.m_ParentBehaviour = null;

			return newAudioSourceInfo;
		}
		
		return null;
	}
	
	//------------------------------------------------------------------------
	public IEnumerator RocketPowerupSequence()
	{
		m_RocketLoopSound.Play();
		m_RocketLoopSound.volume = 0f;

		while(GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Rocket)
		{
			// The volume rises by 4 per second toward SFX × pause volume clamped to 0..1. At 60
			// fps that is about 0.067 per frame, so full volume comes in 0.25 s. While paused the
			// cap is 0, so Min holds the loop silent.
			m_RocketLoopSound.volume = Mathf.Min(m_RocketLoopSound.volume + Time.deltaTime * 4f, Mathf.Clamp01(m_SFXVolume * m_PauseVolume));

			yield return null;	
		}

		// Once the rocket power-up ends, the volume falls by 5 per second and the loop then stops.
		while(m_RocketLoopSound.volume > 0f)
		{
			m_RocketLoopSound.volume -= Time.deltaTime * 5f;

			yield return null;
		}

		m_RocketLoopSound.Stop();
	}

	//------------------------------------------------------------------------
	private void OnGameStateChanged()
	{
		// Both volumes are reloaded from PlayerPrefs on every state change, which overrides any
		// Set…Volume call made since.
		m_SFXVolume = PlayerPrefs.GetInt("sfxVolume", 100) / 100.0f;
		m_MusicVolume = PlayerPrefs.GetInt("musicVolume", 100) / 100.0f;
		
		switch(GameController.CurrentGameState)
		{
			case GameController.GameState.Playing:
				// If menu music is still playing on entering Playing, it is stopped. Before that,
				// the dead sound plays at its base level × SFX volume, but only when music volume
				// is above zero.
				if(m_MenuMusic.isPlaying)
				{
					if(m_MusicVolume > 0f)
					{
						m_OnDeadSound.volume = m_SFXVolume * m_OnDeadSoundVolume;
						m_OnDeadSound.Play();
					}

					m_MenuMusic.Stop();
				}
				// Entering Playing with a dead horse stops every running fade, drops the game
				// music at 10 per second (about a tenth of a second from full volume) and fades
				// ambience back in.
				if (GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead)
				{
					StopAllCoroutines();
					StartCoroutine("FadeOutMusic", 10);
					StartCoroutine("FadeInAmbience", 0.2f);
				}
				else
				{
					// Music restarts only when the engine is on and it is not already playing,
					// after a half-second delay at normal pitch. Its volume is set to the music
					// setting either way, and ambience fades out by 1 per second.
					if(GameController.SharedController.PlayerHorse.m_IsEngineOn && !m_InGameMusic.isPlaying)
					{
						m_InGameMusic.pitch = 1f;
		                m_InGameMusic.PlayDelayed(0.5f);
					}

					m_InGameMusic.volume = m_MusicVolume;
					
					StartCoroutine("FadeOutAmbience", 1f);
				}				

				break;
			
			case GameController.GameState.CharacterSelect:
				m_InGameMusic.Stop();
				m_InGameMusic.pitch = 1f;

				// StopAllCoroutines below would cut a running intro fade partway, so a fading
				// intro is stopped outright here.
				if(m_IntroStreamFading)
				{
					m_IntroStream.Stop();
				}
				
				// Widens the waterfall's audible range; see the fade formula in
				// PannedVolumeSound.Update.
				m_SeahorseCoveWaterfall.m_VolumeRangeScale = 2f;
				
				StopAllCoroutines();		
				StartCoroutine("FadeInAmbience", 0.5f);
				StartCoroutine("FadeInMenuMusic", 1f);
				StartCoroutine("FadeOutMenuMusicFilter");

				// Zeroing the loop levels makes the next Update treat the footstep loops as
				// silent. A loop still playing is then stopped unless its target is above zero.
				for(int i=0;i<m_LoopVolumes.Length;++i)
				{
					m_LoopVolumes[i] = 0f;
				}
				break;
		}

		m_PrevGameState = GameController.CurrentGameState;
	}

	//------------------------------------------------------------------------
	IEnumerator FadeOutAmbience(float speed)
	{
		// Each fade-out lowers the volume by speed per second, never below 0, and then stops the
		// source. For example, speed 2 from 1.0 takes half a second.
		while(m_InGameAmbience.volume > 0)
		{
			m_InGameAmbience.volume = Mathf.Max(m_InGameAmbience.volume - Time.deltaTime * speed, 0f);

			yield return null;
		}
		
		m_InGameAmbience.Stop();
	}

	//------------------------------------------------------------------------
	public void FadeOutIntro()
	{
		StartCoroutine("FadeOutIntroStream", 2f);
	}

	//------------------------------------------------------------------------
	IEnumerator FadeOutIntroStream(float speed)
	{
		// Read by OnGameStateChanged when entering character select.
		m_IntroStreamFading = true;

		while(m_IntroStream.volume > 0)
		{
			m_IntroStream.volume = Mathf.Max(m_IntroStream.volume - Time.deltaTime * speed, 0f);
			
			yield return null;
		}

		m_IntroStream.Stop();
	}

	//------------------------------------------------------------------------
	IEnumerator FadeOutMusic(float speed)
	{
		while(m_InGameMusic.volume > 0)
		{
			m_InGameMusic.volume = Mathf.Max(m_InGameMusic.volume - Time.deltaTime * speed, 0f);
			
			yield return null;
		}
		
		m_InGameMusic.Stop();
	}

	//------------------------------------------------------------------------
	IEnumerator FadeOutMenuMusic(float speed)
	{
		while(m_MenuMusic.volume > 0)
		{
			m_MenuMusic.volume = Mathf.Max(m_MenuMusic.volume - Time.deltaTime * speed, 0f);
			
			yield return null;
		}
		
		m_MenuMusic.Stop();
	}

	//------------------------------------------------------------------------
	IEnumerator FadeInAmbience(float speed)
	{
		// Starts the ambience if needed, then raises it by speed per second up to the current SFX
		// volume. The target is read each frame, and an SFX volume of 0 ends the loop at once.
		if(!m_InGameAmbience.isPlaying)
		{
			m_InGameAmbience.Play();        
		}
		
		while(m_InGameAmbience.volume < m_SFXVolume)
		{
			m_InGameAmbience.volume = Mathf.Clamp(m_InGameAmbience.volume + Time.deltaTime * speed, 0f, m_SFXVolume);
			
			yield return null;
		}
	}

	//------------------------------------------------------------------------
	public void StartPostGameMusic()
	{

	}

	//------------------------------------------------------------------------
	IEnumerator FadeInMenuMusicWithFilter(float speed)
	{
		// Only a source that is not already playing gets the filter switched on at 1500 Hz before
		// it starts. A playing track keeps its current filter state.
		if(!m_MenuMusic.isPlaying)
		{
			m_MenuMusicLowPassFilter.enabled = true;
			m_MenuMusicLowPassFilter.cutoffFrequency = 1500f;
			m_MenuMusic.Play();
		}

		while(m_MenuMusic.volume < m_MusicVolume)
		{
			m_MenuMusic.volume = Mathf.Clamp(m_MenuMusic.volume + Time.deltaTime * speed, 0f, m_MusicVolume);

			yield return null;
		}
	}

	//------------------------------------------------------------------------
	IEnumerator FadeInMenuMusic(float speed)
	{
		if(!m_MenuMusic.isPlaying)
		{
			// Unlike FadeInMenuMusicWithFilter, this version starts the track with the low-pass
			// filter off.
			m_MenuMusicLowPassFilter.enabled = false;
			m_MenuMusic.Play();
		}

		while(m_MenuMusic.volume < m_MusicVolume)
		{
			m_MenuMusic.volume = Mathf.Clamp(m_MenuMusic.volume + Time.deltaTime * speed, 0f, m_MusicVolume);
			
			yield return null;
		}
	}

	//------------------------------------------------------------------------
	IEnumerator FadeInMenuMusicFilter()
	{
		float speed = 3f;
		float fadeFraction = 0f;
		m_MenuMusicLowPassFilter.enabled = true;

		float startFilter = m_MenuMusicLowPassFilter.cutoffFrequency;
		
		while(fadeFraction < 1f)
		{
			fadeFraction += Time.deltaTime * speed;
			
			// Eases the cutoff from its current value to 1500 Hz over about a third of a second
			// (speed 3) along a quarter sine. For example, a fraction of 0.5 gives sin(π/4) ≈
			// 0.707 of the way.
			m_MenuMusicLowPassFilter.cutoffFrequency = Mathf.Lerp(startFilter, 1500f, Mathf.Sin(fadeFraction * Mathf.PI * 0.5f));
			
			yield return null;
		}
	}

	//------------------------------------------------------------------------
	IEnumerator FadeOutMenuMusicFilter()
	{
		float speed = 2f;
		float fadeFraction = 1f;

		float startFilter = m_MenuMusicLowPassFilter.cutoffFrequency;
		
		while(fadeFraction > 0f)
		{
			fadeFraction -= Time.deltaTime * speed;
			
			// The fraction runs from 1 down to 0 over about half a second. At 1 the cutoff is the
			// starting value, and it eases up to 22000 Hz. For example, from 1500 Hz at a fraction
			// of 0.5 (weight 0.707), the cutoff is about 7500 Hz. Lerp clamps, so a fraction below
			// 0 gives exactly 22000.
			m_MenuMusicLowPassFilter.cutoffFrequency = Mathf.Lerp(22000f, startFilter, Mathf.Sin(fadeFraction * Mathf.PI * 0.5f));
			
			yield return null;
		}

		m_MenuMusicLowPassFilter.enabled = false;
	}

	//------------------------------------------------------------------------
	public void PlayChestOpenSound()
	{
		m_ChestOpenSound.Play();
		// Uses the base level cached in Awake, so the result is the same on every call whatever
		// the volume was before.
		m_ChestOpenSound.volume = m_ChestOpenSoundVolume * m_SFXVolume;
	}

	//------------------------------------------------------------------------
	public void PlayIntroStreamSound()
	{
		m_IntroStream.volume = m_SFXVolume * m_IntroStreamVolume;
		// Starts 0.22 s after the call, at base level × SFX volume.
		m_IntroStream.PlayDelayed(0.22f);
	}

	//------------------------------------------------------------------------
	void Update()
	{
		LinkedListNode<AudioSourceInfo> sourceNode = m_PlayingSources.First;
		LinkedListNode<AudioSourceInfo> nextNode = null;
		
		while(sourceNode != null)
		{
			// Next is saved before Remove, because a removed node no longer links to the rest of
			// the list.
			nextNode = sourceNode.Next;

			// A source that has finished is stopped, its owner is told, and it goes back to the
			// free queue and free parent. Looping sources stay in the list until something stops
			// them.
			if(!sourceNode.Value.m_AudioSource.isPlaying)
			{
				sourceNode.Value.m_AudioSource.Stop();

				if(sourceNode.Value.m_ParentBehaviour != null)
					sourceNode.Value.m_ParentBehaviour.SendMessage("OnSoundFinished", sourceNode.Value, SendMessageOptions.DontRequireReceiver);
				
				m_PlayingSources.Remove(sourceNode);
				m_FreeAudioSources.Enqueue(sourceNode.Value);
				sourceNode.Value.m_Transform.parent = m_FreeSourceParent;
			}

			sourceNode = nextNode;
		}

		m_PauseVolume = 1f;

		Horse playerHorse = GameController.SharedController.PlayerHorse;

		if(GameController.IsPaused)
		{
			m_PauseVolume = 0f;
		}

		// The footstep loops are driven only when the player horse exists and its engine is on.
		// Otherwise the else branch fades all four out.
		if(playerHorse != null && playerHorse.m_IsEngineOn)
		{
			float landTarget = 0f;
			float waterTarget = 0f;

			float runTarget = 0f;
			float gallopTarget = 0f;

			if(playerHorse)
			{
				// Island selects the land loops and Ocean the water loops. Any other surface
				// leaves both targets at 0, so all four fade out.
				switch(playerHorse.CurrentSurfaceState)
				{
				case Horse.SurfaceState.Island:
					landTarget = 1f;
					break;
				case Horse.SurfaceState.Ocean:
					waterTarget = 1f;
					break;
				}

				// BoostRatio splits the mix between gallop and run, and both are scaled by
				// horizontal speed over the maximum, clamped to 0..1. For example, a boost of 0.25
				// at 6 of 12 gives gallop 0.125 and run 0.375, and moving left gives 0.
				gallopTarget = playerHorse.BoostRatio;
				runTarget = 1f - gallopTarget;

				float horVelocityRatio = Mathf.Clamp01(playerHorse.CurrentVelocity.x / playerHorse.m_MaxHorizontalVelocity);

				gallopTarget *= horVelocityRatio;
				runTarget *= horVelocityRatio;
			}

			float platformTarget = 1f;

			bool isWinPause = GameController.SharedController.IsHitPaused;

			// isWinPause is a copy of IsHitPaused, so this test passes when hit-paused, or
			// otherwise when Time.timeScale is 0.
			if(GameController.SharedController.IsHitPaused || !isWinPause && Time.timeScale == 0f)
			{
				platformTarget = 0f;
			}

			// Puffed states and the rocket power-up also mute the footsteps, through the same
			// platform multiplier of 0.
			if(playerHorse.CurrentPuffState != Horse.PuffState.None)
			{
				platformTarget = 0f;
			}

			if(playerHorse.PowerUpState == ChestScript.PowerupType.Rocket)
			{
				platformTarget = 0f;
			}

			float soundUpdateSpeed = 4f;

			// For each loop, the target is surface × gait. The cap is SFX × platform × pause ×
			// surface volume, and the last argument picks the loop's slot in m_LoopVolumes.
			UpdateSoundVolume(ref m_RunLandSound,
			                  landTarget * runTarget,
				              m_SFXVolume * platformTarget * m_PauseVolume * m_LandSurfaceVolume,
			                  soundUpdateSpeed, 0);

			UpdateSoundVolume(ref m_GallopLandSound,
			                  landTarget * gallopTarget,
				              m_SFXVolume * platformTarget * m_PauseVolume *m_LandSurfaceVolume,
			                  soundUpdateSpeed, 1);

			UpdateSoundVolume(ref m_RunWaterSound,
			                  waterTarget * runTarget,
				              m_SFXVolume * platformTarget * m_PauseVolume *m_WaterSurfaceVolume,
			                  soundUpdateSpeed, 2);

			UpdateSoundVolume(ref m_GallopWaterSound,
			                  waterTarget * gallopTarget,
				              m_SFXVolume * platformTarget * m_PauseVolume *m_WaterSurfaceVolume,
			                  soundUpdateSpeed, 3);



			m_WasEngineOn = true;
		}
		else
		{
			m_WasEngineOn = false;

			float soundUpdateSpeed = 4f;
			
			UpdateSoundVolume(ref m_RunLandSound, 0f, 0f, soundUpdateSpeed, 0);
			UpdateSoundVolume(ref m_GallopLandSound, 0f, 0f, soundUpdateSpeed, 1);
			UpdateSoundVolume(ref m_RunWaterSound, 0f, 0f, soundUpdateSpeed, 2);
			UpdateSoundVolume(ref m_GallopWaterSound, 0f, 0f, soundUpdateSpeed, 3);
		}

		// In Options, the three long tracks jump straight to their settings so slider changes are
		// heard at once. Elsewhere the volumes are only capped at setting × pause, so fades keep
		// control below the cap and pausing silences them.
		if(GameController.CurrentGameState == GameController.GameState.Options)
		{
			m_InGameMusic.volume = m_MusicVolume;
			m_InGameAmbience.volume = m_SFXVolume;
			m_MenuMusic.volume = m_MusicVolume;
		}
		else
		{
			m_InGameMusic.volume = Mathf.Clamp(m_InGameMusic.volume, 0f, m_MusicVolume * m_PauseVolume);
			m_InGameAmbience.volume = Mathf.Clamp(m_InGameAmbience.volume, 0f, m_SFXVolume * m_PauseVolume);
			m_MenuMusic.volume = Mathf.Clamp(m_MenuMusic.volume, 0f, m_MusicVolume * m_PauseVolume);
		}
	}

	//------------------------------------------------------------------------
	public AudioSourceInfo PlaySFX(ref RandomizedSound source)
	{
		// Sounds triggered while paused get a scale of 0, so they play silently but still take a
		// pooled source.
		return source.Play(m_SFXVolume * m_PauseVolume);
	}

	//------------------------------------------------------------------------
	public void PlayClick()
	{
		// Played through the pool at the click's cached base level × SFX volume; m_MenuClick
		// itself only provides the clip.
		PlayOneShot(m_MenuClick.clip, m_SFXVolume * m_DefaultMenuClickVolume);
	}

	//------------------------------------------------------------------------
	public AudioSourceInfo PlayOneShot(AudioClip clip, float volume, float pitch = 1f, float pan = 0f, bool isLoop = false)
	{		
		// When no free source exists, nothing plays and null is returned.
		AudioSourceInfo audioSourceInfo = RequestAudioSource();

		if(audioSourceInfo != null)
		{
			audioSourceInfo.m_AudioSource.pan = pan;
			audioSourceInfo.m_AudioSource.volume = volume;
			audioSourceInfo.m_AudioSource.pitch = pitch;
			audioSourceInfo.m_AudioSource.clip = clip;
			// A looping one-shot stays in the playing list until something stops it, since Update
			// only takes back sources that are not playing.
			audioSourceInfo.m_AudioSource.loop = isLoop;

			audioSourceInfo.m_AudioSource.Play();
		}

		return audioSourceInfo;
	}

	//------------------------------------------------------------------------
	public void PlayError()
	{
		PlayOneShot(m_MenuError.clip, m_SFXVolume * m_DefaultMenuErrorVolume);
	}

	//------------------------------------------------------------------------
	void UpdateSoundVolume(ref AudioSource source, float targetVolume, float globalVolume, float interpSpeed, int index)
	{
		float currentVolume = m_LoopVolumes[index];
		float newVolume = currentVolume;

		if(targetVolume < currentVolume)
		{
			// The level moves toward the target by interpSpeed per real second. Unscaled time lets
			// fades continue when timeScale is 0. For example, at speed 4, going from 0.5 to a
			// target of 1 takes 0.125 s.
			newVolume = Mathf.Max(targetVolume, currentVolume - Time.unscaledDeltaTime * interpSpeed);
		}
		else if(targetVolume > currentVolume)
		{
			newVolume = Mathf.Min(targetVolume, currentVolume + Time.unscaledDeltaTime * interpSpeed);
		}

		// The source starts once its level rises above 0 and stops once it reaches 0, so silent
		// loops do not keep playing.
		if(!source.isPlaying)
		{
			if(newVolume > 0f)
			{
				source.Play();
			}
		}
		else if(newVolume <= 0f)
		{
			source.Stop();
		}
		
		m_LoopVolumes[index] = newVolume;

		// The level is stored before global scaling. For example, a level of 0.5 with a global of
		// 0.8 gives a volume of 0.4.
		source.volume = newVolume * globalVolume;
	}

}
