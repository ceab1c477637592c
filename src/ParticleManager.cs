using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
//----------------------------------------------------------------------------
// Handles the creation and management of particle effects between scenes
public class ParticleManager : MonoBehaviour 
{
	#region Exposed members
	
	public List<ParticleDefinition> m_ParticleDefinitions;
	
	#endregion
	
	#region Static accessors
	
	private static ParticleManager sm_ParticleManager;
	public static ParticleManager SharedManager
	{
		get { return sm_ParticleManager; }
	}
	
	#endregion
	
	#region Types
	
	//----------------------------------------------------------------------------
	// Internal wrapper so we can can around all effect types and read in what we need as well
	private class ParticleEffectObject
	{
		public Transform m_Transform;
		public ParticleSystem m_ParticleSystem;
		public Material m_Material;
	}
	
	//----------------------------------------------------------------------------
	// Externally visible (Inspector visible) implementation of a particle effect
	[Serializable]
	public class ParticleDefinition
	{
		public GameObject m_Prefab;
		public int m_MaxInstances;
		public string m_Identifier;
		public bool m_PlayWhilstPaused;
		public bool m_HasCustomisableColors;
		
		private int m_Hash;
		
		public int Hash { get { return m_Hash; } }
		
		public void ComputeHash()
		{
			// The identifier must be non-null. Callers look effects up with
			// GetEffectIndex(identifier.GetHashCode()), and the first definition with an equal
			// hash wins.
			m_Hash = m_Identifier.GetHashCode();
		}
	}
	#endregion
	#region Hidden members
	
	private Transform m_FreeEffectsParent;

	private Queue<ParticleEffectObject>[] m_FreeEffects;
	private List<ParticleEffectObject>[] m_ActiveEffects;
	private List<ParticleEffectObject>[] m_ManuallyControlledEffects;
	
	private float m_LastInterval;
	
	#endregion
	
	#region Unity callbacks

	//----------------------------------------------------------------------------
	void Awake()
	{
		// The last instance to run Awake becomes the shared one.
		sm_ParticleManager = this;
		
		// Init dictionaries with empty structures
		m_FreeEffects = new Queue<ParticleEffectObject>[m_ParticleDefinitions.Count];
		// All pool arrays are indexed by a definition's position in the list, the same index
		// GetEffectIndex returns.
		m_ActiveEffects = new List<ParticleEffectObject>[m_ParticleDefinitions.Count];
		m_ManuallyControlledEffects = new List<ParticleEffectObject>[m_ParticleDefinitions.Count];

		GameObject lParentObject = new GameObject();
		m_FreeEffectsParent = lParentObject.transform;
		lParentObject.name = "Unused Effects";
		m_FreeEffectsParent.parent = transform;
		// Pooled objects sit under an inactive parent, so they stay hidden and do nothing.
		lParentObject.SetActive(false);
		
		// for each definition, init
		int lIter = 0;
		foreach(ParticleDefinition lDefinition in m_ParticleDefinitions)
		{
			InitParticleType(lIter, lDefinition.m_Prefab, lDefinition.m_MaxInstances, lDefinition.m_HasCustomisableColors);
			
			// Update the hash of the effect
			lDefinition.ComputeHash();
			
			lIter++;
		}
	}
	
	//----------------------------------------------------------------------------
	// Init particle system for this type
	void InitParticleType(int type, GameObject prefab, int maxEffects, bool hasCustomisableColors)
	{
		// set up collections
		m_FreeEffects[type] = new Queue<ParticleEffectObject>(maxEffects);
		m_ActiveEffects[type] = new List<ParticleEffectObject>(maxEffects);
		m_ManuallyControlledEffects[type] = new List<ParticleEffectObject>(maxEffects);
		
		// Add all instances to free list
		for(int i = 0; i < maxEffects; i++)
		{
			ParticleEffectObject lEffectObject = new ParticleEffectObject();
			
			// Every instance is created up front and the pool never grows. At most m_MaxInstances
			// of a type play at once, and TriggerEffect returns null when none are free.
			GameObject lParticleObject = (GameObject)Instantiate(prefab);
			lParticleObject.SetActive(false);
			lParticleObject.transform.parent = m_FreeEffectsParent.transform;
			lEffectObject.m_ParticleSystem = lParticleObject.GetComponent<ParticleSystem>();
			if(hasCustomisableColors)
			{
				// Reading renderer.material gives each instance its own material copy, so tinting
				// one effect does not tint the others.
				lEffectObject.m_Material = lParticleObject.particleSystem.renderer.material;
				// Starts white so an untinted effect keeps its base colours.
				lEffectObject.m_Material.SetColor("_BaseColor", Color.white);
			}
			lEffectObject.m_Transform = lParticleObject.transform;
			m_FreeEffects[type].Enqueue(lEffectObject);
		}
	}
	
	//----------------------------------------------------------------------------
	// Update is called once per frame
	void Update()
	{
		// Real seconds since the last Update, so the value keeps counting while game time is
		// stopped.
		float lInterval = Time.realtimeSinceStartup - m_LastInterval;
		
		// Go through all particle effect types
		for(int i = 0; i < m_ParticleDefinitions.Count; i++)
		{
			// j advances only when nothing is removed, because RemoveAt shifts the next effect
			// into slot j.
			int j = 0;
			// For all active particle emitters of that type
			while(j < m_ActiveEffects[i].Count)
			{
				// Returned to the pool when it stops playing or when ShouldCleanupParticleEffect
				// returns false for its x position.
				if(!m_ActiveEffects[i][j].m_ParticleSystem.isPlaying ||
				   !GameController.SharedController.ShouldCleanupParticleEffect(m_ActiveEffects[i][j].m_Transform.position.x))
				{
					// Reset effect to free list
					GameObject lParticleObject = m_ActiveEffects[i][j].m_Transform.gameObject;
					lParticleObject.SetActive(false);
					lParticleObject.transform.parent = m_FreeEffectsParent.transform;
					m_FreeEffects[i].Enqueue(m_ActiveEffects[i][j]);
					
					// Remove effect from active list
					m_ActiveEffects[i].RemoveAt(j);
				}
				else
				{
					// If the effect is a emitter that should be played while paused, particles are paused and the game is paused
					if(m_ParticleDefinitions[i].m_PlayWhilstPaused && 
						m_ActiveEffects[i][j].m_ParticleSystem.isPlaying &&
						GameController.SharedController.IsHitPaused &&
						!GameController.IsPaused)
					{
						// Advances by the elapsed real time without restarting, then resumes. Such
						// effects keep animating during a hit pause but not during a full pause.
						m_ActiveEffects[i][j].m_ParticleSystem.Simulate(lInterval, true, false);
						m_ActiveEffects[i][j].m_ParticleSystem.Play();
					}
					j++;
				}
			}
		}
		
		m_LastInterval = Time.realtimeSinceStartup;
	}
	
	//----------------------------------------------------------------------------
	// Destroys a manually triggered emitter from the manual effects array and adds it back
	public void DestroyManualEmitter(GameObject emitter, int typeIndex)
	{
		// Manual effects are never recycled by Update. The caller must pass the typeIndex used
		// when triggering, or the effect never returns to the pool.
		for(int i = 0; i < m_ManuallyControlledEffects[typeIndex].Count; i++)
		{
			if(m_ManuallyControlledEffects[typeIndex][i] != null && m_ManuallyControlledEffects[typeIndex][i].m_ParticleSystem.gameObject == emitter)
			{
				// Stop emitting particles
				m_ManuallyControlledEffects[typeIndex][i].m_ParticleSystem.Stop();
				
				
				// Collect emitter and put it back on the shelf
				GameObject lParticleObject = m_ManuallyControlledEffects[typeIndex][i].m_ParticleSystem.gameObject;
				lParticleObject.SetActive(false);
				lParticleObject.transform.parent = m_FreeEffectsParent.transform;
				m_FreeEffects[typeIndex].Enqueue(m_ManuallyControlledEffects[typeIndex][i]);
				
				//Collect
				m_ManuallyControlledEffects[typeIndex].RemoveAt(i);
				
				//Done
				return;
			}
		}
		Debug.Log("Tried to destroy a non-active effect");
	}
	
	#endregion
	
	#region Particle Manager interface
	
	//----------------------------------------------------------------------------
	// Get a particle effect index by the hash of its string name
	public int GetEffectIndex(int hashCode)
	{
		for(int i = 0; i < m_ParticleDefinitions.Count; i++)
		{
			if(hashCode == m_ParticleDefinitions[i].Hash)
			{
				return i;	
			}
		}
		
		Debug.Log("Failed to find particle effect");
		return -1;
	}
	
	//----------------------------------------------------------------------------
	// Trigger the effect of a given type at position 'position', returns transform of object used to play the effect if successful
	public Transform TriggerEffect(int effectIndex, Vector3 position, Color color, bool destroyManually = false, int angle = 0)
	{
		// effectIndex must be a valid index; the -1 from a failed lookup throws here.
		if(m_FreeEffects[effectIndex].Count > 0)
		{
			ParticleEffectObject lParticleObject = m_FreeEffects[effectIndex].Dequeue();
			
			if(lParticleObject != null)
			{
				// Unparented so the effect leaves the inactive pool parent and the position is in
				// world space.
				lParticleObject.m_Transform.parent = null;
				lParticleObject.m_Transform.gameObject.SetActive(true);
				
				lParticleObject.m_Transform.position = position;
				
				// With an angle of 0 the instance keeps its rotation from earlier use. An angle of
				// 30 gives (-60, 90, 0).
				if(angle != 0)
				{
					lParticleObject.m_Transform.eulerAngles = new Vector3(-90 + angle, 90, 0);
				}
				
				lParticleObject.m_ParticleSystem.Play();
				
				if(destroyManually)
				{
					m_ManuallyControlledEffects[effectIndex].Add(lParticleObject);
				}
				else
				{
					m_ActiveEffects[effectIndex].Add(lParticleObject);
				}
				
				// Used for effects with customisable colors
				{
					// The material is set only for definitions with m_HasCustomisableColors; for
					// any other effect the colour is ignored.
					if(lParticleObject.m_Material)
					{
						lParticleObject.m_Material.SetColor("_BaseColor", color);
					}
				}
				
				return lParticleObject.m_Transform;
			}
		}
		
		return null;
	}
	#endregion
}
