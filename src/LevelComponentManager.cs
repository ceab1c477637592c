/*
 * Builds the endless level from component definitions and places each one just off the right edge
 * of the camera. On startup it reads an XML list of component files from Resources and parses each
 * file into a LevelComponentDef. Objects that share a prefab path share one LevelObjectPool. It
 * then fills one shuffled queue per ComponentType, filtered by the current area and difficulty.
 * Each frame, Update pops components from these queues, alternating Obstacle and Island unless a
 * transition or end-game flag is set, and destroys the oldest component once it has scrolled off
 * the left. It also places and tints the parallax background for the current area, and it updates
 * one pool per frame in turn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.IO;

/// <summary>
/// Pairs a scene object with the size of the box its position may vary within; LevelComponentParams
/// draws this box as a yellow gizmo.
/// </summary>
[Serializable]
public class RandomizedObjectPosition
{
	public GameObject	m_Object;
	public Vector3		m_Bounds;
}

/// <summary>
/// Start must run before Update, because it creates the pool list and the type queues that Update
/// and LoadNewComponent index without checks.
/// </summary>
public class LevelComponentManager : MonoBehaviour
{
	/// <summary>
	/// Both tints start as opaque white and are replaced whenever the gradient sky reports new
	/// colours, so SpawnAreaBG can reapply the latest ones to a newly chosen background material.
	/// </summary>
	private Color32 m_BGSpriteColor				= new Color32( 255, 255, 255, 255 );
	private Color32 m_DistantBGSpriteColor		= new Color32( 255, 255, 255, 255 );
	/// <summary>
	/// Lower bound on the x centre of every spawned component; LoadNewComponent takes the larger of
	/// this and the camera-based spawn point.
	/// </summary>
	public float m_IntialSpawnDistance;
	/// <summary>
	/// When false, only one component is ever loaded at a time, and the next one spawns only after
	/// the current one has been destroyed.
	/// </summary>
	public bool m_MultipleComponentsAllowed;
	public bool m_ForceSpawnBGParallax;
	
	// bg stuff
	public ParallaxObject[] m_BGParallaxObjects = new ParallaxObject[(int)GameController.AreaType.Max];
	/// <summary>
	/// Both parallax arrays are indexed by the integer value of GameController.AreaType; an empty
	/// slot means that area has no background of that layer.
	/// </summary>
	public ParallaxObject[] m_DistantBGParallaxObjects = new ParallaxObject[(int)GameController.AreaType.Max];
	public GameObject m_BGObject;
	public GameObject m_DistantBGObject;
	private Material m_DistantBGObjectMaterial;
	private Material m_BackgroundSharedMaterial;
	
	/// <summary>
	/// Max means no component has been loaded yet, so the first default pick in LoadNewComponent is
	/// Obstacle; Restart sets Obstacle instead, which makes its first default pick Island.
	/// </summary>
	LevelComponentParams.ComponentType m_PrevComponentType		= LevelComponentParams.ComponentType.Max;
    private int m_ComponentIndex;
    private LevelComponentDef m_PrevLoadedComponent;

	/// <summary>
	/// -1 means idle. A value of 0 or more is decremented once per LoadNewComponent call, and all
	/// queues are rebuilt when it drops below zero.
	/// </summary>
	private int					m_QueueRegenerateCountdown	= -1;

	/// <summary>
	/// Maps a prefab path from the XML to its LevelObjectPool, so every object naming the same path
	/// draws from a single pool.
	/// </summary>
	Hashtable					m_LevelObjectPoolHashTable	= new Hashtable();
	List< LoadedComponent >		m_LoadedComponents			= new List< LoadedComponent >();
	List< LevelComponentDef >	m_LevelComponentDefs		= new List< LevelComponentDef >();
	List< GameObject >			m_SlicedObjects				= new List< GameObject >();

	private Transform			m_FreeObjectsParent;
	
	// Component Timeline
	List< LevelObjectPool >		m_LevelObjectPoolList;
	/// <summary>
	/// One list per ComponentType value. Components are taken from the end of each list, so the
	/// shuffle in GenerateComponentQueues sets the play order.
	/// </summary>
	List< LevelComponentDef >[]	m_LevelComponentQueues;	// list of components based on type

	public List< GameObject > SlicedObjects
	{ 
		get { return m_SlicedObjects; } 
		set { m_SlicedObjects = value; }
	}

	// Reference to the parent object of unused level objects
	public Transform FreeObjectsParent
	{
		get { return m_FreeObjectsParent; }
	}

	// Use this for initialization
	void Start()
	{
		m_Transform		= transform;
		m_CameraTransform = Camera.main.transform;

		// Cached so LoadComponent can place every component relative to the ocean's current
		// height.
		m_OceanColliderObject = OceanScript.Instance.OceanColliderTransform;

		// Create object reference to the "parent" object
		GameObject gameObject = new GameObject();
		// Container for unused level objects; it is deactivated below, and children of an inactive
		// object are inactive in the hierarchy.
		m_FreeObjectsParent = gameObject.transform;
		// The handler stores the sky's colours as well as applying them, so backgrounds spawned
		// later get the current tint.
		GradientSky.ColoursChanged += 
				new GradientSky.OnColorsChanged(OnSkyColorChanged);

		// Set the parents name
		gameObject.name = "Unused Objects";

		// Set the parent to the level component manager
		m_FreeObjectsParent.parent = m_Transform;

		// Disable the main game object
		gameObject.SetActive(false);

		// load up the component file
		// load in the components
		m_LevelObjectPoolList	= new List<LevelObjectPool>();
		// Paths come back without extensions because Resources.Load expects extensionless paths;
		// the backslash replacement below makes the path use forward slashes.
		List< string > componentFilePaths = LoadComponentFileList();

		foreach( string fullFileName in componentFilePaths )
		{
			LevelComponentDef component = new LevelComponentDef( Path.GetFileNameWithoutExtension( fullFileName ) );
			TextAsset componentAsset = Resources.Load( fullFileName.Replace( "\\", "/" ) ) as TextAsset;
			XmlDocument doc = new XmlDocument();
			// Root attributes set the component-wide values. Its children are either Coins/Object
			// entries or an AreaTypes block, and every other child is ignored.
			doc.LoadXml( componentAsset.text );
						
			// Parse the document
			foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
			{
				// Unknown attributes are ignored. Decimals are read with a '.' separator whatever
				// the device culture.
				switch (attr.Name)
				{
				case "Width":
					component.m_Width = float.Parse(attr.Value, CultureInfo.InvariantCulture);
					break;
				case "HeightAboveOcean":
					component.m_HeightAboveOcean = float.Parse(attr.Value, CultureInfo.InvariantCulture);
					break;
				case "BirdTriggerValid":
					component.m_BirdTriggerValid = bool.Parse(attr.Value);
					break;
				case "MonkeyShipTime":
					component.m_MonkeyShipTime = float.Parse(attr.Value, CultureInfo.InvariantCulture);
					break;
				case "Difficulty":
					component.m_Difficulty = int.Parse( attr.Value );
					break;
				case "MaxDifficulty":
					component.m_MaxDifficulty = int.Parse( attr.Value );
					break;
				case "MonkeyShipType":
					component.m_MonkeyShipType 
						= (MonkeyShip.BoatType)Enum.Parse( typeof(MonkeyShip.BoatType), attr.Value );
					break;
				case "BirdTriggerCoords":
					component.m_BirdTriggerCoords = float.Parse(attr.Value, CultureInfo.InvariantCulture);
					break;
				case "Type":
					component.m_ComponentType 
						= (LevelComponentParams.ComponentType)Enum.Parse( typeof(LevelComponentParams.ComponentType), attr.Value );
					break;
				}
			}

			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				// Coins entries are spawned through CoinManager from their String attribute, while
				// Object entries use a prefab pool; both share the same attribute parsing.
				if (node.Name == "Coins" || node.Name == "Object")
				{
					// Create new level object
					LevelObjectDef levelObject = new LevelObjectDef();
					levelObject.m_IsCoins = node.Name == "Coins";

					foreach (XmlAttribute attr in node.Attributes)
					{
						switch (attr.Name)
						{
						case "String":
							levelObject.m_CoinString = attr.Value;
							break;
						case "Path":
							// The first object naming a path creates its pool and registers it in
							// both the hashtable and the list that Update cycles through; later
							// objects reuse that pool and only add a reference.
							LevelObjectPool pool 	= m_LevelObjectPoolHashTable[ attr.Value ] as LevelObjectPool;
							if( pool == null )
							{
								pool = new LevelObjectPool( attr.Value );
								m_LevelObjectPoolHashTable.Add( attr.Value, pool );
								m_LevelObjectPoolList.Add( pool );
							}
							pool.AddReference();
							levelObject.m_PrefabPool = pool;
							break;
						case "Position":
							levelObject.m_Position = Vector3Helper.FromString(attr.Value);
							break;
						case "RandomizedPosition":
							levelObject.m_RandomizedPosition = Vector3Helper.FromString( attr.Value );
							break;
						case "Scale":
							levelObject.m_Scale = Vector3Helper.FromString(attr.Value);
							break;
						case "Rotation":
							levelObject.m_Rotation = Vector3Helper.FromString(attr.Value);
							break;
						case "Dynamic":
							levelObject.m_IsDynamic = bool.Parse(attr.Value);
							break;
						case "Layer":
							levelObject.m_SortingLayer = Int32.Parse( attr.Value );
							break;
						case "Order":
							levelObject.m_SortingOrder = Int32.Parse( attr.Value );
							break;
						}
					}

					// Parsing Finished
					
					// Add new level object
					component.m_LevelObjects.Add(levelObject);
				}
				else if (node.Name == "AreaTypes")
				{
					// The array length equals the child count. A child with no AreaType attribute
					// leaves its slot at the enum's zero value. An entry of AreaType.Max makes the
					// component valid in every area.
					int index = 0;
					component.m_ValidAreaTypes 
						= new GameController.AreaType[node.ChildNodes.Count];

					foreach (XmlNode childNode in node.ChildNodes)
					{

						foreach (XmlAttribute attr in childNode.Attributes)
						{
							switch (attr.Name)
							{
							case "AreaType":
								component.m_ValidAreaTypes[index++]
									= (GameController.AreaType)Enum.Parse( typeof(GameController.AreaType), attr.Value );
								break;
							}
						}
					}
				}

			}

			// Reset the reference counters on all pools
			foreach( LevelObjectPool levelObjectPool in m_LevelObjectPoolHashTable.Values )
			{
				// Runs after every file, so the reference counts added by AddReference never
				// accumulate across component files.
				levelObjectPool.ResetReferenceCount();
			}

			// Add new level component
			m_LevelComponentDefs.Add(component);
			// Allocates one empty list per ComponentType, with capacity for the definitions parsed
			// so far; the last allocation made in this loop is the one that gets filled.
			m_LevelComponentQueues = new List< LevelComponentDef >[ (int)LevelComponentParams.ComponentType.Max ];
			for( int i = 0 ; i < m_LevelComponentQueues.Length ; ++i )
			{
				m_LevelComponentQueues[ i ] = new List< LevelComponentDef >( m_LevelComponentDefs.Count );
			}
		}
		
		// Iterate through each level object pool and tell it that the level component manager is the
		// parent
		foreach( DictionaryEntry entry in m_LevelObjectPoolHashTable )
		{
			LevelObjectPool node = entry.Value as LevelObjectPool;	
			// Every pool is handed this manager once, after all files are parsed, so a pool shared
			// by several components is initialised only once.
			node.Initialise( this );
		}

		// forceClear empties every queue first, so each type is filled from scratch for the
		// starting area and difficulty.
		GenerateComponentQueues( true );	// Forcefully fill all queues
		GameController.SharedController.OnGameStateChanged += new GameController.GameControllerFunction(OnGameStateChanged);
        GameController.SharedController.OnAreaTypeChanged += new GameController.AreaChangeFunction(OnAreaTypeChanged);
		// These are the materials on the scene's fixed background objects. SpawnAreaBG later
		// replaces the near background material with the active parallax object's material.
		m_DistantBGObjectMaterial = m_DistantBGObject.renderer.sharedMaterial;
		m_BackgroundSharedMaterial = m_BGObject.renderer.sharedMaterial;

		if( m_BackgroundSharedMaterial )
		m_BackgroundSharedMaterial.SetColor( "_BaseColor", m_BGSpriteColor );

		if( m_DistantBGObjectMaterial )
		m_DistantBGObjectMaterial.SetColor( "_BaseColor", m_DistantBGSpriteColor );

		// On a quick launch, the game-state callback that normally places the background may not
		// fire, so the background is spawned here directly.
		if( GameController.SharedController.m_QuickLaunch )
		{
			SpawnAreaBG();
		}
	}

	/// <summary>
	/// Shows the background for GameController's current area. In CharacterSelect or Tutorial it
	/// first hides the parallax objects of every area, because a previous run may have left another
	/// area's backgrounds active.
	/// </summary>
	void SpawnAreaBG()
	{
		for( int i = 0 ; i < m_BGParallaxObjects.Length ; ++i )
		{
			if( GameController.CurrentGameState == GameController.GameState.CharacterSelect 
				|| GameController.CurrentGameState == GameController.GameState.Tutorial )
			{
				if( m_BGParallaxObjects[ i ] != null )
				m_BGParallaxObjects[ i ].gameObject.SetActive( false );

				if( m_DistantBGParallaxObjects[ i ] != null )
				m_DistantBGParallaxObjects[ i ].gameObject.SetActive( false );
			}
		}

		ParallaxObject bgParallaxObject 		= m_BGParallaxObjects[ (int)GameController.SharedController.CurrentAreaType ];
		ParallaxObject distantBGParallaxObject 	= m_DistantBGParallaxObjects[ (int)GameController.SharedController.CurrentAreaType ];
		m_BackgroundSharedMaterial				= null;

		if( bgParallaxObject )
		{
			float cameraWidth 	= GameController.SharedController.CameraWidth;
			// Puts the background's left edge at the camera's right edge. For example, camera x 0,
			// camera width 20 and sprite width 30 give 0 + 10 + 15 = 25, so the left edge is at 25
			// - 15 = 10.
			float xCoord 		= m_CameraTransform.position.x + ( cameraWidth * 0.5f ) + ( bgParallaxObject.m_MinSpriteBounds.x * 0.5f );

			// choose a default spawn position
			if( GameController.CurrentGameState == GameController.GameState.CharacterSelect
				|| GameController.CurrentGameState == GameController.GameState.Tutorial )
			{
				// In the menu states, the background uses a fixed authored position instead of
				// scrolling in from off-screen.
				xCoord = bgParallaxObject.m_PressStartOffset.x;
			}
			else if( GameController.CurrentGameState == GameController.GameState.Playing
				&& m_LoadedComponents.Count > 0 )
			{
				// During play, after components have loaded, an area switch shifts the new
				// background further right by the object's own offset.
				xCoord += bgParallaxObject.m_AreaSwitchLoadOffset;
			}

			bgParallaxObject.gameObject.SetActive( true );
			bgParallaxObject.transform.localScale = Vector3.one;
			// The y position is half the sprite height, so the sprite's lower edge sits at y 0.
			bgParallaxObject.ForcePosition( new Vector3( xCoord, bgParallaxObject.m_MinSpriteBounds.y * 0.5f, 0 ) );

			if( distantBGParallaxObject )
			{
				distantBGParallaxObject.gameObject.SetActive( true );
				distantBGParallaxObject.transform.localScale = Vector3.one;
				distantBGParallaxObject.ForcePosition( new Vector3( xCoord, distantBGParallaxObject.m_MinSpriteBounds.y * 0.5f, 0 ) );
			}

			// Taken from the first child's shared material, so tinting it changes every renderer
			// that shares this material; sky colour events later go to this material.
			m_BackgroundSharedMaterial	= bgParallaxObject.transform.GetChild(0).renderer.sharedMaterial;

			if( m_BackgroundSharedMaterial )
			m_BackgroundSharedMaterial.SetColor( "_BaseColor", m_BGSpriteColor );

			if( m_DistantBGObjectMaterial )
			m_DistantBGObjectMaterial.SetColor( "_BaseColor", m_DistantBGSpriteColor );
		}
	}

	/// <summary>
	/// Applies the new tints to the current materials and remembers them for materials assigned
	/// later by SpawnAreaBG.
	/// </summary>
	void OnSkyColorChanged( GradientSky.SkySettings settings )
	{
		if( m_BackgroundSharedMaterial )
		m_BackgroundSharedMaterial.SetColor( "_BaseColor", settings.m_BGSpriteColor );

		if( m_DistantBGObjectMaterial )
		m_DistantBGObjectMaterial.SetColor( "_BaseColor", settings.m_DistantBGSpriteColor );
		
		m_BGSpriteColor = settings.m_BGSpriteColor;
		m_DistantBGSpriteColor = settings.m_DistantBGSpriteColor;
	}

	/// <summary>
	/// Debug hook for a tk2d toggle. While the toggle is on, LoadNewComponent reloads the
	/// previously loaded definition instead of the one it popped.
	/// </summary>
	public void ForceComponentToggled( tk2dUIItem parameter )
	{
		tk2dUIToggleControl toggleControl = parameter.GetComponent< tk2dUIToggleControl >();

		if( toggleControl != null )
		{
			m_DebugForceComponent = toggleControl.IsOn;
		}
	}

	private bool m_DebugForceComponent;
	

	// Load the component filelist
	private List<string> LoadComponentFileList()
	{

		// Each Path attribute on a child of the list file's root adds one entry; the order of
		// entries in the file is the order in which components are parsed.
		List<string> componentFilePaths = new List<string>();

		// open up the component file list
		TextAsset componentListAsset = Resources.Load( "Components/ComponentFilePaths" ) as TextAsset;

		// open the xml document
		XmlDocument doc = new XmlDocument();
		doc.LoadXml( componentListAsset.text );

		// Parse the document
		foreach (XmlNode node in doc.DocumentElement.ChildNodes)
		{
			foreach (XmlAttribute attr in node.Attributes)
			{
				switch (attr.Name)
				{
				case "Path":
					
					// ChangeExtension with null strips the extension, for example
					// "Components/Reef.xml" becomes "Components/Reef".
					componentFilePaths.Add( Path.ChangeExtension( attr.Value, null ) );
					break;
				}
			}
		}

		return componentFilePaths;
	}

	/// <summary>
	/// Rebuilds the queues. forceClear empties all of them first; otherwise only queues that are
	/// already empty are refilled. Every queue is reshuffled in either case, including queues that
	/// still hold entries.
	/// </summary>
	void GenerateComponentQueues( bool forceClear )
	{
		if( m_LevelComponentQueues != null && forceClear )
		{
			for( int i = 0 ; i < m_LevelComponentQueues.Length ; ++i )
			{
				m_LevelComponentQueues[ i ].Clear();
			}
		}

		for( int i = 0 ; i < (int)LevelComponentParams.ComponentType.Max ; ++i )
		{
			// Is the queue empty?
			if( m_LevelComponentQueues[ i ].Count == 0 )
			{
				// add them all?
				for( int j = 0 ; j < m_LevelComponentDefs.Count ; ++j )
				{
					bool bAddToList = false;
					LevelComponentDef componentDef = m_LevelComponentDefs[ j ];

					if( (int)componentDef.m_ComponentType == i )
					{
						// Does the component overwrite the area which they change?
						if( componentDef.m_ValidAreaTypes != null )
						{
							for( int k = 0 ; k < componentDef.m_ValidAreaTypes.Length ; ++k )
							{
								// A definition without an AreaTypes block is allowed in every
								// area; one with the block must list the current area or
								// AreaType.Max.
								if( componentDef.m_ValidAreaTypes[ k ] == GameController.AreaType.Max
									|| componentDef.m_ValidAreaTypes[ k ] == GameController.SharedController.CurrentAreaType )
								{
									bAddToList = true;
									break;
								}
							}
						}
						else
						{
							bAddToList = true;
						}

						// Does the component overwrite the difficulty?
						if( componentDef.m_Difficulty > GameController.SharedController.CurrentDifficulty )
						{
							bAddToList = false;
						}

						// Difficulty is an inclusive minimum, and a positive MaxDifficulty is an
						// exclusive maximum. For example, Difficulty 2 with MaxDifficulty 5 is
						// queued only at difficulties 2, 3 and 4. A MaxDifficulty of 0 means no
						// upper limit.
						if( componentDef.m_MaxDifficulty > 0 && 
								componentDef.m_MaxDifficulty <= GameController.SharedController.CurrentDifficulty )
						{
							bAddToList = false;
						}


						if( bAddToList )
						{
							m_LevelComponentQueues[ i ].Add( componentDef );
						}
					}
				}
			}
		}

		for( int i = 0 ; i < m_LevelComponentQueues.Length ; ++i )
		{
	        // The upper bound of the integer Random.Range is exclusive, so randomIndex runs up to
	        // count-1 and an element may stay in place.
	        var count = m_LevelComponentQueues[ i ].Count;
	        
	        // This is a Fisher–Yates shuffle run backwards. With 3 entries, the last slot swaps
	        // with a random index from 0 to 2, then slot 1 swaps with index 0 or 1, and the loop
	        // stops when one unshuffled entry remains.
	        while (count > 1)
	        {
	            // Unfortunately our random library isn't up here yet
	            int randomIndex = UnityEngine.Random.Range(0, count);
	            --count;
	            LevelComponentDef temp = m_LevelComponentQueues[ i ][ count ];
	            m_LevelComponentQueues[ i ][ count ] 		= m_LevelComponentQueues[ i ][ randomIndex ];
	            m_LevelComponentQueues[ i ][ randomIndex ] 	= temp;
	        }
	    }
	}

	private int m_PoolUpdateIndex;

	bool m_NextComponentIsTransition;
	bool m_NextComponentIsEndgame;
	bool m_BirdTriggerActive;
	float m_NextBirdTriggerCoords;

	private Transform m_Transform;

	// Update is called once per frame
	void Update()
	{
		float cameraWidth 				= GameController.SharedController.CameraWidth;

		// Spawning and despawning pause while the game is paused, but the bird trigger check and
		// pool updates below still run.
		if( GameController.SharedController == null || !GameController.IsPaused )
		{
			// Are there any components loaded in?
			if( m_LoadedComponents.Count == 0 )
			{
				// load in a new component
				if( GameController.CurrentGameState == GameController.GameState.Playing
					&& GameController.SharedController.StateTime > 1.0f
					&& !GameController.SharedController.m_MonkeyShip.gameObject.activeSelf)
				{
					// The first component spawns only while playing, after more than one second in
					// that state, and while the monkey ship is hidden.
					int nextComponentType = -1;

					// If we're doing the end game animations next then force that through
					if( m_PrevComponentType == LevelComponentParams.ComponentType.EndGamePrepare )
					{
						// After EndGamePrepare the next component is EndGame. A pending transition
						// or end-game flag checked just below overrides this choice.
						nextComponentType = (int)LevelComponentParams.ComponentType.EndGame;
					}
					
					if( m_NextComponentIsTransition )
						nextComponentType = (int)LevelComponentParams.ComponentType.Transition;
					else if( m_NextComponentIsEndgame )
						nextComponentType = (int)LevelComponentParams.ComponentType.EndGamePrepare;

					LoadNewComponent( nextComponentType );
				}
			}
			else
			{
				// Add other components?
				if( m_MultipleComponentsAllowed
					&& m_LoadedComponents[ m_LoadedComponents.Count - 1 ].m_ComponentType != (int)LevelComponentParams.ComponentType.Transition
					&& m_LoadedComponents[ m_LoadedComponents.Count - 1 ].m_ComponentType != (int)LevelComponentParams.ComponentType.EndGamePrepare
					&& m_LoadedComponents[ m_LoadedComponents.Count - 1 ].m_ComponentType != (int)LevelComponentParams.ComponentType.EndGame
					&& m_LoadedComponents.Count == 1 )
				{
					// The next component spawns once the current one's right edge has moved left
					// of the camera's right edge, so it appears before a gap can show on screen.
					if( m_LoadedComponents[ 0 ].m_Transform.position.x + m_LoadedComponents[ 0 ].m_Width * 0.5f < m_CameraTransform.position.x + cameraWidth * 0.5f )
					{
						// Spawning waits while the monkey ship is active, unless the ship is in
						// its IntroEscaping state.
						if( !GameController.SharedController.m_MonkeyShip.gameObject.activeSelf || 
								GameController.SharedController.m_MonkeyShip.m_BoatState == MonkeyShip.BoatState.IntroEscaping)
						{
							int nextComponentType = -1; 
							if( m_NextComponentIsTransition )
								nextComponentType = (int)LevelComponentParams.ComponentType.Transition;
							else if( m_NextComponentIsEndgame )
								nextComponentType = (int)LevelComponentParams.ComponentType.EndGamePrepare;
							
							LoadNewComponent( nextComponentType );
						}
					}
				}
				
				// Destroy the oldest component?
				if( m_LoadedComponents[ 0 ].m_Transform.position.x + m_LoadedComponents[ 0 ].m_Width * 0.5f < m_CameraTransform.position.x - cameraWidth * 0.5f )
				{
					// Removes the oldest component once its right edge has passed the camera's
					// left edge, which means it is fully off-screen.
					DestroyComponent( 0 );
				}
			}
		}
				
		if( m_BirdTriggerActive )
		{
			// The trigger stays active until the player's x passes the centre of the component
			// that enabled it.
			if( GameController.CurrentPlayerPosition.x > m_NextBirdTriggerCoords )
			{
				m_BirdTriggerActive = false;
			}
		}

		// Update one level object pool (GC optimisation)
		if( m_LevelObjectPoolList.Count > 0 )
		{
			// Round-robin update: with 4 pools, each pool's Update runs once every 4 frames.
			m_LevelObjectPoolList[ m_PoolUpdateIndex ].Update();

			m_PoolUpdateIndex++;

			if( m_PoolUpdateIndex >= m_LevelObjectPoolList.Count )
			{
				m_PoolUpdateIndex	= 0;
			}
		}
	}

	public void ForceNextComponent()
	{
		// Debug forcing is switched off for the reload, so a newly popped component replaces the
		// current one; the flag is restored afterwards.
		bool bDebugTmp = m_DebugForceComponent;
		m_DebugForceComponent = false;
		
		// destroy the last component
		DestroyComponent( 0 );
		
		// load in new
		LoadNewComponent();
		
		
		m_DebugForceComponent = bDebugTmp;
	}

	/// <summary>
	/// Entering CharacterSelect or Tutorial resets the level and shows that area's menu background.
	/// </summary>
	void OnGameStateChanged()
	{
		if( GameController.CurrentGameState == GameController.GameState.CharacterSelect 
			|| GameController.CurrentGameState == GameController.GameState.Tutorial )
		{
			SpawnAreaBG();
			Restart();
		}
	}

	void OnAreaTypeChanged( int direction )
	{
		// A countdown of 0 means the next LoadNewComponent still picks from the old queues and
		// then rebuilds them all for the new area.
		m_QueueRegenerateCountdown = 0;
		SpawnAreaBG();
	}

	public void TriggerTransitionComponent()
	{
		// At difficulty 7 or higher, the next component starts the end game instead of a
		// transition. Otherwise the transition is queued, and an area change follows once it has
		// loaded.
		if( GameController.SharedController.CurrentDifficulty >= 7 )
			m_NextComponentIsEndgame = true;
		else
		{
			m_NextComponentIsTransition = true;
			m_AwaitingAreaChange = true;
		}
	}

	public void TriggerEndGameComponent()
	{
		m_NextComponentIsEndgame = true;
	}

	/// <summary>
	/// Picks a type, pops a definition from that type's queue and spawns it to the right of the
	/// camera and of the last loaded component. A type of -1 means the default Obstacle/Island
	/// alternation.
	/// </summary>
	void LoadNewComponent( int type = -1 )
	{
		int claimedType = type;
		
		// init endgame animations
		if( type == (int)LevelComponentParams.ComponentType.EndGame )
		{
			// Effects for the final component: a screen shake, an explosion sound and the
			// GameComplete achievement.
			GameController.SharedController.GameCamera.TriggerScreenShake( 2.0f, 0.5f, GameCamera.ScreenShakeCause.Explosion, true );
			SFXManager.SharedManager.m_ExplosionSound.Play( SFXManager.SharedManager.SFXVolume );
			GameCenterInit.IncrementAchievementScore( GameCenterInit.AchievementType.GameComplete, 100 );
		}
		
		if( type == -1 )
		{
			if( m_PrevComponentType == LevelComponentParams.ComponentType.Obstacle )
			{
				claimedType				= (int)LevelComponentParams.ComponentType.Island;
			}
			else
			{
				claimedType				= (int)LevelComponentParams.ComponentType.Obstacle;
			}
		}
		
		// Can't play the same type twice in a row
		if( claimedType == (int)m_PrevComponentType )
		{
			// A repeat of the previous type moves up or down by one and wraps around. From
			// Obstacle (1), -1 gives 0, which is below Obstacle, so it becomes EndGamePrepare (5).
			// From EndGamePrepare, +1 gives 6 (Max), which becomes Obstacle.
			claimedType	+= ( UnityEngine.Random.Range( 0.0f, 1.0f ) > 0.5f ) ? -1 : +1;
			
			if( claimedType < (int)LevelComponentParams.ComponentType.Obstacle )	claimedType  = (int)LevelComponentParams.ComponentType.EndGamePrepare;
			else if( claimedType >= (int)LevelComponentParams.ComponentType.Max )
				claimedType  = (int)LevelComponentParams.ComponentType.Obstacle;
		}
		
		// Does the list have the type?
		if( m_LevelComponentQueues[ claimedType ].Count == 0
			&& claimedType != (int)LevelComponentParams.ComponentType.Transition )
		{
			// set it to the last component type?
			if( claimedType != (int)m_PrevComponentType )
			{
				// If the chosen queue is empty, the previous type is used instead. If the chosen
				// type already equals the previous type, Island and Obstacle are swapped. A
				// Transition pick skips this fallback, so an empty Transition queue loads nothing.
				claimedType	= (int)m_PrevComponentType;
			}
			else
			{	
				if( claimedType == (int)LevelComponentParams.ComponentType.Island )
					claimedType =	(int)LevelComponentParams.ComponentType.Obstacle;
				else
					claimedType =	(int)LevelComponentParams.ComponentType.Island;
			}
		}
		
		if( m_LevelComponentQueues != null )
		{			
			List<LevelComponentDef> queue = m_LevelComponentQueues[ claimedType ];
			
			if( queue.Count > 0 )
			{	
				// Pop the last element
				LevelComponentDef component = queue[ queue.Count - 1 ];
				queue.RemoveAt( queue.Count - 1 );
				
				// All components are used up - regenerate queues
				if( queue.Count == 0 )
				{
					// Refills only this type's emptied queue, but every queue is reshuffled.
					GenerateComponentQueues( false );
				}

				if( m_DebugForceComponent )
				{
					component	= m_PrevLoadedComponent;
				}
				
				float cameraWidth 				= GameController.SharedController.CameraWidth;
				
				// Components are placed by their centre so that they abut. For example, camera x
				// 10, camera width 20 and component width 8 give 24. If the latest component has
				// centre 20 and width 12, its edge requires 20 + 6 + 4 = 30, so the new component
				// goes to 30.
				float gameWorldX				= Mathf.Max( m_IntialSpawnDistance, m_CameraTransform.position.x + 
				                                            ( cameraWidth * 0.5f ) + ( component.m_Width * 0.5f ) );
				
				if( m_LoadedComponents.Count > 0 )
				{
					LoadedComponent latestComponent = m_LoadedComponents[ m_LoadedComponents.Count - 1 ];
					gameWorldX = Mathf.Max( gameWorldX, latestComponent.m_Transform.position.x 
					                       + ( latestComponent.m_Width * 0.5f ) + ( component.m_Width * 0.5f ) );
				}
				
				// load the thing
				LoadComponent( component, gameWorldX, claimedType );
				
				// check bird trigger
				if( component.m_BirdTriggerValid )
				{
					m_BirdTriggerActive = true;
					// The trigger point is the new component's centre x; Update clears the trigger
					// when the player passes it.
					m_NextBirdTriggerCoords = gameWorldX;
				}
				
				// can we play Monkey Ship here?
				if( component.m_MonkeyShipTime > 0.0f )
				{
					GameController.SharedController.SpawnMonkeyShip( component.m_MonkeyShipTime, component.m_MonkeyShipType );
				}
				
				m_PrevLoadedComponent = component;

				if( !m_DebugForceComponent )
				{
					// This counter advances only when debug forcing is off, and it wraps to 0 at
					// the number of definitions.
					m_ComponentIndex++;
					
					if (m_ComponentIndex >= m_LevelComponentDefs.Count)
					{
						m_ComponentIndex = 0;
					}
				}
				
				m_PrevComponentType		= (LevelComponentParams.ComponentType)claimedType;
			}
		}

		// Regenerate the component queues
		if( m_QueueRegenerateCountdown >= 0 )
		{
			// This runs after the pick above, so the component chosen in the same call still comes
			// from the queues built for the previous area.
			m_QueueRegenerateCountdown--;
			
			// Ok time is up, regenerate the component queues
			if( m_QueueRegenerateCountdown < 0 )
			{
				GenerateComponentQueues( true );
			} 
		}
		// Both flags are cleared even when no component was loaded, so a pending transition or
		// end-game request is used up by this call.
		m_NextComponentIsTransition	= false;
		m_NextComponentIsEndgame	= false;
	}
	
	void LoadComponent(LevelComponentDef component, float xCoord, int componentType)
	{
		// Calculate Position
		Vector3 position = new Vector3(xCoord, 0, 0);
		
		// Add Ocean height if available
		if (m_OceanColliderObject != null)
		{
			// Without an ocean collider, the component stays at y 0.
			position.y = m_OceanColliderObject.position.y + component.m_HeightAboveOcean;
		}
		
		// Create new empty game object
		GameObject newGameObject = new GameObject( component.m_Name );
		Transform newTransform = newGameObject.transform;
		newTransform.parent = m_Transform;
		// Parented to the manager first, then given its world position, so the parent's transform
		// does not offset the spawn point.
		newTransform.localPosition = Vector3.zero;
		newTransform.position = position;
		
		// Create new loaded component
		LoadedComponent loadedComponent = new LoadedComponent();
		loadedComponent.m_GameObject = newGameObject;
		loadedComponent.m_Transform = newGameObject.transform;
		loadedComponent.m_Width = component.m_Width;
		loadedComponent.m_ComponentType = componentType;
		
		foreach( LevelObjectDef levelObject in component.m_LevelObjects )
		{	
			if( levelObject.m_IsCoins )
			{
				// Create a new level object instance
				LevelObjectInstance instance = new LevelObjectInstance();
				
				// Add Coins
				instance.m_GameObject = CoinManager.Instance.SpawnCoins( newGameObject.transform, 
				                                                        levelObject.m_Position, 
				                                                        levelObject.m_CoinString ).gameObject;
				
				instance.m_GameObject.SetActive( true );
				instance.m_IsCoins = true;
				
				loadedComponent.m_LevelObjects.Add( instance );
			}
			else
			{
				// If the pool returns no instance, one new instance is created and the request is
				// repeated; if that still returns null, the object is left out of the component.
				LevelObjectInstance instance = levelObject.m_PrefabPool.Instantiate();  
				
				if( instance == null )
				{
					levelObject.m_PrefabPool.CreateNewInstance();
					instance = levelObject.m_PrefabPool.Instantiate();
				}
				
				if( instance != null )
				{
					instance.m_Transform.parent = newGameObject.transform;
					Vector3 objectPosition	= levelObject.m_Position;
					
					// randomised position?
					if( levelObject.m_RandomizedPosition != Vector3.zero )
					{
						// The offset is uniform within plus or minus half the given extent on x
						// and y; for example, an extent of 4 gives an offset from -2 to 2. The z
						// extent is ignored.
						objectPosition.x += UnityEngine.Random.Range( -levelObject.m_RandomizedPosition.x * 0.5f, levelObject.m_RandomizedPosition.x * 0.5f );
						objectPosition.y += UnityEngine.Random.Range( -levelObject.m_RandomizedPosition.y * 0.5f, levelObject.m_RandomizedPosition.y * 0.5f );
					}
					
					instance.m_Transform.localPosition	= objectPosition;
					instance.m_Transform.rotation = Quaternion.Euler( levelObject.m_Rotation );
					
					if( instance.m_Transform.localScale != levelObject.m_Scale )
					{
						instance.m_Transform.localScale = levelObject.m_Scale;
					}
					
					// Dynamic objects are flagged for manual cleanup. When their component is
					// destroyed, they are detached and added to the pool's orphaned list instead
					// of being returned.
					instance.m_ManualCleanup 	= levelObject.m_IsDynamic;
					
					instance.m_GameObject.SetActive( true );
					
					loadedComponent.m_LevelObjects.Add( instance );
				}
			}
		}
		
		m_LoadedComponents.Add( loadedComponent );
	}
	
	private bool m_AwaitingAreaChange;

	/// <summary>
	/// True only while the single loaded component is a Transition.
	/// </summary>
	public bool IsTransitioning()
	{
		return m_LoadedComponents.Count== 1 && 
				m_LoadedComponents[ 0 ].m_ComponentType == (int)LevelComponentParams.ComponentType.Transition;
	}

	private Transform m_CameraTransform;

	private Transform m_OceanColliderObject;

	void DestroyComponent(int index)
	{
		if( index < m_LoadedComponents.Count )
		{
			LoadedComponent loadedObject = m_LoadedComponents[index];
			if (loadedObject != null)
			{
				// The pending area change fires when a component is destroyed while the newest
				// loaded component is the Transition; the next area and sky are then applied once.
				if( m_AwaitingAreaChange )
				{
					if( m_LoadedComponents[ m_LoadedComponents.Count - 1 ].m_ComponentType == (int)LevelComponentParams.ComponentType.Transition )
					{
						GameController.SharedController.MoveToNextArea();
						GameController.SharedController.UpdateSky();

						m_AwaitingAreaChange	= false;
					}
				}

				// Release objects
				foreach( LevelObjectInstance instance in loadedObject.m_LevelObjects )
				{
					// Each instance is released according to how it was created: coins go back
					// through CoinManager, pooled objects return to their pool, and dynamic ones
					// are detached into the pool's orphaned list.
					if( instance.m_IsCoins )
					{
						CoinManager.Instance.DestroyCoins( instance.m_GameObject.transform );
					}
					else if( !instance.m_ManualCleanup )
					{
						instance.m_LevelObjectPool.Return( instance );
					}
					else
					{
						instance.m_Transform.parent = null;
						instance.m_LevelObjectPool.m_OrphanedObjects.Add( instance );
					}
				}
				loadedObject.m_LevelObjects.Clear();
				
				// Runs only after every instance has been released.
				GameObject.DestroyImmediate( loadedObject.m_GameObject );
				m_LoadedComponents.Remove(loadedObject);
			}
		}
	}

	/// <summary>
	/// Releases every loaded component the same way DestroyComponent does, but never triggers an
	/// area change. It then sets the previous type to Obstacle, so the first default pick is
	/// Island, and rebuilds all queues.
	/// </summary>
	public void Restart()
	{
		m_AwaitingAreaChange = false;
		
		while( m_LoadedComponents.Count > 0 )
		{
			LoadedComponent loadedObject = m_LoadedComponents[0];
			if (loadedObject != null)
			{
				// Release objects
				foreach( LevelObjectInstance instance in loadedObject.m_LevelObjects )
				{
					if( instance.m_IsCoins )
					{
						CoinManager.Instance.DestroyCoins( instance.m_GameObject.transform );
					}
					else if( !instance.m_ManualCleanup )
					{
						instance.m_LevelObjectPool.Return( instance );
					}
					else
					{
						instance.m_Transform.parent = null;
						instance.m_LevelObjectPool.m_OrphanedObjects.Add( instance );
					}
				}

				loadedObject.m_LevelObjects.Clear();
				
				GameObject.DestroyImmediate( loadedObject.m_GameObject );
				m_LoadedComponents.Remove(loadedObject);
			}
		}

		m_NextComponentIsTransition	= false;
		m_NextComponentIsEndgame	= false;

		m_PrevComponentType			= LevelComponentParams.ComponentType.Obstacle;

		m_QueueRegenerateCountdown	= -1;

		// The countdown is cleared first, so no delayed rebuild is left over from before the
		// restart.
		GenerateComponentQueues( true );
		m_PrevLoadedComponent = null;
	}
}
