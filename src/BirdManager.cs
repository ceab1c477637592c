/*
 * Keeps per-type pools of ready-made flying objects, releases them one at a time from just past
 * the right edge of the world view, and recycles them once they leave it. Awake builds, for every
 * prefab of every BirdConfig, a queue of inactive instances under a hidden holder, grouped in an
 * array indexed by BirdType. Update counts down a spawn timer while m_NumBirdsToSpawn is positive,
 * picks a type and a pool valid for the current area, and moves an instance from the free queue to
 * the active list. The cleanup pass in Update and Reset move instances back. Awake must run before
 * Update or Reset, since both read m_BirdData.
 */
using UnityEngine;
using System.Collections.Generic;

public class BirdManager : MonoBehaviour {
	/// <summary>
	/// Max means no forced type; any other value overrides the random type in Update, though
	/// outside the Playing state Bird still wins.
	/// </summary>
	public BirdType m_ForceBirdType = BirdType.Max;
	public bool m_AllowCleanup = true;

	/// <summary>
	/// Pending spawn count; Update spawns only while it is positive and lowers it once per
	/// successful spawn.
	/// </summary>
	public int m_NumBirdsToSpawn;

	public float m_BirdSpawnTimeMin = 1;
	public float m_BirdSpawnTimeMax = 1;
	
	public float m_MinBirdHeight = 15;
	public float m_MaxBirdHeight = 40;
	/// <summary>
	/// Places new spawns this far beyond the right edge and serves as the margin in the off-screen
	/// tests of CanCleanupBird.
	/// </summary>
	public float m_EstimatedBirdWidth = 5;
	
	public List<BirdConfig> m_BirdConfigs;
	/// <summary>
	/// Inactive parent of every pooled instance not in play.
	/// </summary>
	private Transform m_FreeBirdsObject;
	
	private Transform m_Transform;
	/// <summary>
	/// Starts at zero, so the first spawn attempt happens on the first frame that has birds to
	/// spawn.
	/// </summary>
	private float m_Timer;

	[System.Serializable]
	public class BirdConfig
	{
		/// <summary>
		/// Each prefab gets its own pool of maxInstances copies and its own entry in its type's
		/// list.
		/// </summary>
		public GameObject[] birdPrefab;
		/// <summary>
		/// An empty array makes the config valid in every area.
		/// </summary>
		public GameController.AreaType[] validAreaTypes;
		public BirdType birdType;
		public int maxInstances;

        /// <summary>
        /// Added only to the left-edge test in CanCleanupBird, for objects wider than
        /// m_EstimatedBirdWidth.
        /// </summary>
        public float additionalBirdWidth;
        /// <summary>
        /// Composite objects are recycled only when every direct child passes CanCleanupBird; the
        /// parent's own position is not tested.
        /// </summary>
        public bool isCompositeType;
        /// <summary>
        /// Ocean objects spawn at the ocean surface height instead of a random height.
        /// </summary>
        public bool isOceanObject;
	}

	/// <summary>
	/// One pool: free instances waiting in a queue and the instances currently in play.
	/// </summary>
	private class BirdData
	{
		public BirdConfig m_BirdConfig;
		public Queue<Transform> m_FreeBirds;
		public List<Transform> m_ActiveBirds;
		
		public bool IsValidForArea( GameController.AreaType areaType )
		{
			if( m_BirdConfig.validAreaTypes.Length == 0 )
			{
				return true;
			}

			for( int i = 0; i < m_BirdConfig.validAreaTypes.Length; ++i )
			{
				if( m_BirdConfig.validAreaTypes[i] == areaType )
				{
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Indexed by (int)BirdType; a slot stays null when no config uses that type, and configs
	/// sharing a type append to the same list.
	/// </summary>
	private List<BirdData>[] m_BirdData;
	
	public enum BirdType
	{
		Bird = 0,
		Monkey,
		Balloon,
		Rocket,
		Dinghy,
	    Plane,
		Max		
	}
	
	void Awake()
	{
		m_Transform = transform;
		
		GameObject newObj = new GameObject();
		newObj.name = "Unused Birds";
		m_FreeBirdsObject = newObj.transform;
		m_FreeBirdsObject.parent = m_Transform;
		// Deactivating the holder hides every instance parented under it.
		newObj.SetActive(false);
		
		m_BirdData = new List<BirdData>[(int)BirdType.Max];
		for( int i = 0; i < m_BirdConfigs.Count; ++i )
		{
			LoadBirds( m_BirdConfigs[i] );
		}
	}
	
	void LoadBirds( BirdConfig config )
	{
		for( int i = 0; i < config.birdPrefab.Length; ++i )
		{
			BirdData newBirdData = new BirdData();
			newBirdData.m_FreeBirds = new Queue<Transform>(config.maxInstances);
			newBirdData.m_ActiveBirds = new List<Transform>(config.maxInstances);
			newBirdData.m_BirdConfig = config;
			
			for( int index = 0; index < config.maxInstances; ++index )
			{
				GameObject tempBirdObj = (GameObject) GameObject.Instantiate( config.birdPrefab[i] );
				tempBirdObj.SetActive(false);
				tempBirdObj.transform.parent = m_FreeBirdsObject;
				
				newBirdData.m_FreeBirds.Enqueue( tempBirdObj.transform );
			}
			
			// Created on first use, so several configs or prefabs of one type share one list.
			if( m_BirdData[((int)config.birdType)] == null )
			{
				m_BirdData[((int)config.birdType)] = new List<BirdData>();
			}
			m_BirdData[((int)config.birdType)].Add( newBirdData );
		}
	}

	/// <summary>
	/// Returns every active instance of every pool to its free queue and cancels pending spawns.
	/// </summary>
	public void Reset()
	{
		// Every slot is visited, so every type needs at least one config or this throws on a null
		// list.
		for( int type = 0; type < (int)BirdType.Max; ++type )
		{
			List<BirdData> birds = m_BirdData[type];
			for( int birdIndex = 0; birdIndex < birds.Count; ++birdIndex )
			{
				BirdData bird = birds[birdIndex];

				// Always takes element 0 until the list is empty; Remove on that same reference
				// removes the first match, which is element 0.
				while( bird.m_ActiveBirds.Count > 0 )
				{
					bird.m_ActiveBirds[0].parent = m_FreeBirdsObject;
					bird.m_ActiveBirds[0].gameObject.SetActive(false);
					bird.m_FreeBirds.Enqueue( bird.m_ActiveBirds[0] );
					bird.m_ActiveBirds.Remove( bird.m_ActiveBirds[0] );
				}
			}
		}

		m_NumBirdsToSpawn = 0;
	}

	/// <summary>
	/// True when the object is inactive, its right edge (x plus both widths) lies left of
	/// worldStartPos, or its top (y plus m_EstimatedBirdWidth) is below -1. Example: x = -12 with
	/// widths 5 and 0 and worldStartPos = -5 gives -7 &lt; -5, so it can be recycled.
	/// </summary>
	bool CanCleanupBird( Transform birdTransform, BirdConfig config, float worldStartPos, int birdType )
	{
		if( !(birdTransform).gameObject.activeSelf )
		{
			return true;
		}
		
		if( birdTransform.position.x + m_EstimatedBirdWidth + config.additionalBirdWidth < worldStartPos )
		{
			return true;
		}
		
		if( birdTransform.position.y + m_EstimatedBirdWidth < (-1) )
		{
			return true;
		}
		
		return false;
	}
	
	void Update()
	{
		float worldStartPos =0;
		float worldEndPos = 0;
		GameController.SharedController.GetWorldStartEndPositions( ref worldStartPos, ref worldEndPos );
		
		if( m_NumBirdsToSpawn > 0 )
		{
			m_Timer -= Time.deltaTime;
			if( m_Timer < 0 )
			{
				// Integer Random.Range excludes the upper bound, so this yields 0 through Max-1.
				int birdType = Random.Range( 0, (int)BirdType.Max );
				if( m_ForceBirdType != BirdType.Max )
				{
					birdType = (int)m_ForceBirdType;
				}
				
				if( GameController.CurrentGameState != GameController.GameState.Playing )
				{
					birdType = (int)BirdType.Bird; // only spawn birds in options/death/pause menu
				}
					
				GameController.AreaType currentAreaType = GameController.SharedController.CurrentAreaType;
				
				int typeIndex = 0;
				int numBirdsOfTypeValidForArea = m_BirdData[birdType].Count;
				int numValidTypesFound = 0;
				// Counts this type's pools valid for the area, then the second loop picks the k-th
				// valid one. Example: valid pools at indices 0, 2 and 3 give a count of 3; k = 1
				// becomes 0 at index 0 and -1 at index 2, which is chosen.
				for( int i = 0; i < numBirdsOfTypeValidForArea; ++i )
				{
					if( m_BirdData[birdType][i].IsValidForArea( currentAreaType ) )
					{
						numValidTypesFound++;
					}
				}
				
				// With no valid pool the timer stays negative, so a new random type is tried next
				// frame.
				if( numValidTypesFound > 0 )
				{
					int randomBirdIndex = Random.Range( 0, numValidTypesFound );
					for( int i = 0; i < numBirdsOfTypeValidForArea; ++i )
					{
						if( m_BirdData[birdType][i].IsValidForArea( currentAreaType ) )
						{
							randomBirdIndex--;
							if( randomBirdIndex < 0 )
							{
								typeIndex = i;
								break;
							}
						}
					}
				
					BirdData tempBirdData = m_BirdData[birdType][typeIndex];
					// An empty free queue also leaves the timer untouched, so the spawn is retried
					// every frame until an instance is recycled.
					if( (tempBirdData.m_FreeBirds != null) && (tempBirdData.m_FreeBirds.Count > 0) )
					{	
						BirdConfig tempBirdConfig = tempBirdData.m_BirdConfig;
											
						Transform birdTransform = tempBirdData.m_FreeBirds.Dequeue();
						// A destroyed instance is dequeued and dropped without counting as a
						// spawn.
						if( birdTransform )
						{
							birdTransform.parent = m_Transform;
							Vector3 pos;
							if( GameController.CurrentGameState == GameController.GameState.CharacterSelect )
							{
								// In CharacterSelect the height range widens; with the defaults 15
								// and 40 it becomes 22.5 to 160.
								pos = new Vector3( (worldEndPos+m_EstimatedBirdWidth), Random.Range( m_MinBirdHeight*1.5f, m_MaxBirdHeight*4.0f ), 0 );	
							}
							else
							{
								pos = new Vector3( (worldEndPos+m_EstimatedBirdWidth), Random.Range( m_MinBirdHeight, m_MaxBirdHeight ), 0 );
							}
							
							if( tempBirdConfig.isOceanObject )
							{
								// Reads the ocean height at the spawn x.
								pos.y = GameController.SharedController.Ocean.GetHeightAtPoint( pos.x, true );
							}						
							birdTransform.position = pos;
							birdTransform.gameObject.SetActive(true);
							tempBirdData.m_ActiveBirds.Add( birdTransform );
							
							m_NumBirdsToSpawn--;
						}
						
						// The timer resets after any dequeue, whether or not the instance was
						// usable.
						if( GameController.CurrentGameState == GameController.GameState.CharacterSelect )
						{
							m_Timer = Random.Range( 2.0f, 4.0f );
						}
						else
						{
							m_Timer = Random.Range( m_BirdSpawnTimeMin, m_BirdSpawnTimeMax );
						}
						
					}
				}
			}
		}
		
		// Moves each active instance that has left the view back to its free queue, reversing the
		// spawn steps.
		if( m_AllowCleanup )
		{
		
			for( int i = 0; i < (int)BirdType.Max; ++i )
			{
				List<BirdData> birds = m_BirdData[i];
				for( int birdIndex = 0; birdIndex < birds.Count; ++birdIndex )
				{
					BirdData bird = birds[birdIndex];
				
					if( bird.m_ActiveBirds != null )
					{
						BirdConfig config = bird.m_BirdConfig;
					
						for( int j = 0; j < bird.m_ActiveBirds.Count; ++j )
						{
							// Composite types skip the parent test and are decided only by their
							// children below.
							if( config.isCompositeType || CanCleanupBird( bird.m_ActiveBirds[j], config, worldStartPos, i ) )
							{
								// If this is a composite bird type, also check all its children to make sure they can be cleaned up as well
								bool preventRecyle = false;
								if( config.isCompositeType )
								{
									for( int k = 0; k < bird.m_ActiveBirds[j].childCount; ++k )
									{
										if( !CanCleanupBird( bird.m_ActiveBirds[j].GetChild(k), config, worldStartPos, i ) )
										{
											preventRecyle = true;
											break;
										}
									}
								}
								

								if( !preventRecyle )
								{
									bird.m_ActiveBirds[j].parent = m_FreeBirdsObject;
									bird.m_ActiveBirds[j].gameObject.SetActive(false);								
									bird.m_FreeBirds.Enqueue( bird.m_ActiveBirds[j] );
									bird.m_ActiveBirds.Remove( bird.m_ActiveBirds[j] );
								}
							}
						}
					}
				}
			}
		}
	}

}
