/*
 * Drives a pooled flyer that glides left in a straight line with a flapping bob until something
 * hits it, after which the physics engine takes over and it falls while chattering. Awake caches
 * rest rotations, sprites and the offset of an optional carried mine. OnEnable runs on every
 * activation: it restores that rest state, rolls the colour and whether the mine is carried at the
 * current difficulty, and parks the body as kinematic with zero gravity. Update starts the engine
 * once the bird is left of the view's right edge, moves it along its path and releases the mine
 * near the player; HandleCollisionEvent releases the mine on the first hit and switches state. All
 * instances share one static table of sprite ids for the colour variants.
 */
using UnityEngine;

public class FlyingBird : PhysicsObject 
{
	/// <summary>
	/// Colour and component names are joined into sprite names in InitAlternativeSprites, so their
	/// spelling must match the sprite collection.
	/// </summary>
	private enum BirdColor
	{
		Blue = 0,
		Brown,
		Max
	}

	private enum BirdComponent
	{
		Eyes = 0,
		WingFlying,
		BodyFlying,
		Max
	};

	public enum BirdState
	{
		Flying,
		Chattering,
		Max
	}
	
	/// <summary>
	/// Starts at Max so the first SetBirdState(Flying) in OnEnable passes the inequality check and
	/// sets up the oscillators.
	/// </summary>
	private BirdState m_BirdState = BirdState.Max;
	private BirdColor m_ActiveColor;
	/// <summary>
	/// Sprite ids indexed [colour, component], filled once for all instances by the first
	/// randomizing bird to wake.
	/// </summary>
	static private int[,] s_BirdComponentSprites = new int[(int)BirdColor.Max,(int)BirdComponent.Max];
	static private bool s_HasInitializedSprites = false;
	
	private tk2dSprite m_EyesSprite;
	private tk2dSprite m_BodySprite;
	private tk2dSprite m_WingLeftSprite;
	private tk2dSprite m_WingRightSprite;
	
	private Vector3 m_InitialEulerAngles;
	/// <summary>
	/// Base point of the flight path; OnEnable sets it to the world position and Update moves its x
	/// left each frame.
	/// </summary>
	private Vector3 m_InitialPosition;
	
	public Transform m_Eyes;
	public Transform m_BeakTop;
	public Transform m_BeakBottom;
	public Transform m_WingLeft;
	public Transform m_WingRight;
	public Transform m_FootLeft;
	public Transform m_FootRight;
    public MonkeyHead m_MonkeyHead;
	
	public Pupil m_PupilLeft;
	public Pupil m_PupilRight;
	
	private float m_InitialWingLeftRotation;
	private float m_InitialWingRightRotation;
	
	/// <summary>
	/// Extra wing raise, eased toward m_WingsRaisedAngleOffset while chattering and back toward
	/// zero otherwise.
	/// </summary>
	private float m_CurrentWingAngleOffset;
	
	private float m_PlayerOffset;		// how close to player we are. closer=hotter		
	/// <summary>
	/// Scales the flap oscillator's offset into the vertical bob of the flight path.
	/// </summary>
	public float m_WingFlapOscillatorMovementScale;
	private float m_BeakBottomInitialRot;
	private float m_FootInitialRot;
	
	public Oscillator m_BeakChatterOscillator;
	public Oscillator m_WingFlapOscillator;
	public Oscillator m_FootOscillator;

	public ExplodeScript m_ExplodeObject;

    /// <summary>
    /// Kept because OnEnable sets gravity to zero for flight and the first collision restores this
    /// value.
    /// </summary>
    private float m_DefaultGravityScale;
	public float m_WingsRaisedAngleOffset;
	
	private float m_DefaultRotation;

	public Vector2 m_FlapForce;
	
	public bool m_RandomizeColor;
	
	/// <summary>
	/// Set by the first collision and cleared in OnEnable, so the switch to physics happens once
	/// per activation.
	/// </summary>
	private bool m_HasCollided;
    /// <summary>
    /// True once the mine is released, and also set in OnEnable when the difficulty roll decides no
    /// mine is carried, so the drop checks skip it.
    /// </summary>
    private bool m_HasDroppedMine;
	/// <summary>
	/// World units per second that the path moves left; also the leftward speed given to a released
	/// mine.
	/// </summary>
	public float m_FlySpeed;
    public float m_MineDropDistance;
	private Rigidbody2D m_ExplodeObjectRigidBody;
    private PhysicsObject m_ExplodeObjectPhysicsBody;
    /// <summary>
    /// Mine position relative to the bird, captured in Awake; reused to put the mine back on enable
    /// and to carry it each frame.
    /// </summary>
    private Vector3 m_ExplodeTransformOffset;
    private Transform m_ExplodeTransform;
	
	/// <summary>
	/// False until the bird enters the view; until then it stays kinematic and does not move along
	/// its path.
	/// </summary>
	private bool m_EngineOn;

    public bool m_IsIntroBird = false;
	
	// flying birds are non-rigidbody, fly in straight line
	protected override void Awake()
	{
		base.Awake();
        m_DefaultGravityScale = m_RigidBody.gravityScale;
		m_BodySprite = GetComponent<tk2dSprite>();
		if( m_Eyes )
		{
			m_EyesSprite = m_Eyes.GetComponent<tk2dSprite>();
		}

		if( m_WingLeft )
		{
			m_WingLeftSprite = m_WingLeft.GetComponent<tk2dSprite>();
			m_InitialWingLeftRotation = (m_WingLeft).transform.localEulerAngles.z;
		}
		
		if( m_WingRight )
		{
			m_WingRightSprite = m_WingRight.GetComponent<tk2dSprite>();
			m_InitialWingRightRotation = (m_WingRight).transform.localEulerAngles.z;
		}
		
		m_InitialEulerAngles = m_Transform.localEulerAngles;
		m_InitialPosition = m_Transform.localPosition;
		
		if( m_FootLeft )
		{
			m_FootInitialRot = m_FootLeft.localEulerAngles.z;
		}
		
		if( m_BeakBottom )
		{
			m_BeakBottomInitialRot = m_BeakBottom.localEulerAngles.z;	
		}
		
		// Only the first randomizing instance fills the shared table, so the ids come from that
		// one bird's sprite collection.
		if( m_RandomizeColor && !s_HasInitializedSprites )
		{
			tk2dSprite sprite = GetComponent<tk2dSprite>();
			InitAlternativeSprites( sprite );
			s_HasInitializedSprites = true;
		}

        OnCollisionEvent += HandleCollisionEvent;

		// Rest rotation that MoveRotation holds on the straight-line path.
		m_DefaultRotation = m_Transform.eulerAngles.z;

        if( m_ExplodeObject )
		{
            m_ExplodeTransform = m_ExplodeObject.transform;
			m_ExplodeObjectRigidBody = m_ExplodeObject.GetComponent<Rigidbody2D>();
            m_ExplodeObjectPhysicsBody = m_ExplodeObject.GetComponent<PhysicsObject>();

			// Taken in Awake, before OnEnable moves the bird, so it is the offset laid out in the
			// prefab.
			m_ExplodeTransformOffset = m_ExplodeTransform.position - m_Transform.position;
		}
	}

    protected override int GetDefaultPhysicsLayer()
    {
        return GameController.s_BirdLayer;
    }

	/// <summary>
	/// Skips the swap when the colour is unchanged; m_ActiveColor starts at Blue, so a first roll
	/// of Blue keeps the prefab's own sprites. The eye, body and both wing sprites must exist.
	/// </summary>
	void SetColor( BirdColor newColor )
	{
		if( m_ActiveColor != newColor )
		{
			m_EyesSprite.SwapSprite( s_BirdComponentSprites[(int)newColor,(int)BirdComponent.Eyes] );
			m_BodySprite.SwapSprite( s_BirdComponentSprites[(int)newColor,(int)BirdComponent.BodyFlying] );
			m_WingLeftSprite.SwapSprite( s_BirdComponentSprites[(int)newColor,(int)BirdComponent.WingFlying] );		
			m_WingRightSprite.SwapSprite( s_BirdComponentSprites[(int)newColor,(int)BirdComponent.WingFlying] );
			m_ActiveColor = newColor;
		}
	}
	
	/// <summary>
	/// Looks up each colour and component sprite by name, for example Brown with WingFlying gives
	/// "birdBrownWingFlying", and stores the id at [colour, component].
	/// </summary>
	public static void InitAlternativeSprites( tk2dSprite sprite )
	{
		for( int i = 0; i < (int)BirdComponent.Max; ++i )
		{
			for( int j = 0; j < (int)BirdColor.Max; ++j )
			{
				string spriteName = "bird" + ((BirdColor)j).ToString() + ((BirdComponent)i).ToString();
				s_BirdComponentSprites[j,i] = sprite.GetSpriteIdByName( spriteName );
			}
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Undoes any tumbling left over from the previous activation.
		m_Transform.localEulerAngles = m_InitialEulerAngles;
		
		if( m_PupilLeft )
		{
			m_PupilLeft.m_LookType = Pupil.Looktype.Player;
			m_PupilRight.m_LookType = Pupil.Looktype.Player;
			m_PupilRight.m_AllowParentControl = true;
		}
		
		if( m_ExplodeObject )
		{
            // With a mine, the bird snaps to its parent's origin and the mine goes back to its
            // captured offset.
            m_Transform.localPosition = Vector3.zero;
            m_ExplodeTransform.position = m_Transform.position + m_ExplodeTransformOffset;
			
			// always have dropped mine when we get enabled - wait for close-up trigger
			m_ExplodeObjectRigidBody.fixedAngle = true;
            m_ExplodeObjectRigidBody.isKinematic = true;
		}

		SetBirdState( BirdState.Flying );
		
		m_HasCollided = false;

		m_HasDroppedMine = false;
		if( m_RandomizeColor )
		{
			SetColor( (BirdColor)(Random.Range(0,(int)BirdColor.Max)) );	
		}
		
		m_RigidBody.isKinematic = true;
		// The path's base point is wherever the bird sits after the steps above.
		m_InitialPosition = m_Transform.position;

		m_EngineOn = false;
        // Zero gravity keeps the bird level until a collision restores m_DefaultGravityScale.
        m_RigidBody.gravityScale = 0;

        if( m_ExplodeObject )
        {
            float dropChance = 0;
            switch( GameController.SharedController.CurrentDifficulty )
            {
                case GameController.DifficultyType.Easy: dropChance = 0.0f; break;
                case GameController.DifficultyType.Normal: dropChance = 0.5f; break;
                case GameController.DifficultyType.Hard: dropChance = 0.75f; break;
                default: dropChance = 1.0f; break;
            }

            // The mine is carried only when the roll is below dropChance. Example on Normal: a
            // roll of 0.3 keeps it, while 0.7 hides it 100 units below and marks it dropped; on
            // Easy every roll is at least 0, so no mine is carried.
            if( Random.Range(0.0f, 1.0f) >= dropChance )
            {
                m_HasDroppedMine = true; // don't drop minebois
                m_ExplodeTransform.position = m_Transform.position + m_ExplodeTransformOffset + new Vector3( 0.0f, -100.0f, 0.0f );
            }
        }
	}
	
	protected override void Update()
	{
		base.Update();
		
		UpdateOscillators();
		
		// start the engine if we're close enough to the camera
		if( !m_EngineOn )
		{
			float worldStartPos =0;
			float worldEndPos = 0;
			if( GameController.SharedController != null )
			{
				GameController.SharedController.GetWorldStartEndPositions( ref worldStartPos,ref worldEndPos );
				// Intro birds start at once; others wait until they pass left of the view's right
				// edge. The body becomes dynamic, but gravity stays zero.
				if(	m_IsIntroBird || (m_Transform.position.x < worldEndPos) )
				{
					m_EngineOn = true;
					m_RigidBody.isKinematic =false;
				}
			}
		}
		else
		{// engine is on - but if we have a bomb
			//if we've got a minebird - activate mine when player gets close
			if( !m_HasDroppedMine && m_ExplodeObject && (m_ExplodeObject).gameObject.activeSelf  )
			{				
				Vector3 playerPos = GameController.CurrentPlayerPosition;
				Vector3 birdPos = m_Transform.position;
				
				// is the bird behind the player and below the player?

				float playerBirdDistanceSqr = Vector3.SqrMagnitude( GameController.CurrentPlayerPosition - m_Transform.position );

                // Drops when the player is left of and below the bird and within
                // m_MineDropDistance; comparing squared lengths avoids a square root. Example: a
                // distance of 10 gives a limit of 100, and a player offset of (-6, -7) gives 85,
                // so the mine drops.
                if( playerPos.x < birdPos.x
                    && playerPos.y < birdPos.y
                    && playerBirdDistanceSqr < m_MineDropDistance*m_MineDropDistance )
				{
                    if( m_ExplodeObjectPhysicsBody )
                    {
                        m_ExplodeObjectPhysicsBody.ResetForDrop();
                    }
					m_ExplodeObjectRigidBody.isKinematic = false;
					m_ExplodeObjectRigidBody.fixedAngle = false;
					// The mine keeps the bird's leftward speed at release instead of stopping
					// dead.
					m_ExplodeObjectRigidBody.velocity = new Vector2( -m_FlySpeed, 0 );
					m_HasDroppedMine = true;
				}
			}
		}
		
		if( !m_HasCollided|| !m_MonkeyHead )
		{
			// Birds carrying a monkey head stop flapping after a hit; the rest keep flapping. It
			// steps by the frame's scaled time.
			m_WingFlapOscillator.Update( Time.deltaTime );	
		}
		
		// Only the Flying state follows the scripted path; after a collision the bird is
		// Chattering and left to physics.
		if( m_BirdState == BirdState.Flying )
		{
			if( m_EngineOn )
			{
                if (m_IsIntroBird)
                {
                    float worldStartPos = 0;
                    float worldEndPos = 0;
                    GameController.SharedController.GetWorldStartEndPositions(ref worldStartPos, ref worldEndPos);

                    // Wraparound to allow for bird flocking
                    Vector3 tempPosition = m_InitialPosition;
                    // The path moves left at m_FlySpeed per second, and each frame's position
                    // is the previous base point plus the flap bob, one step behind.
                    m_InitialPosition.x -= m_FlySpeed * Time.deltaTime;
                    // Once the base point is 2 units past the left edge, it jumps to 10 units past
                    // the right edge and the body is teleported there instead of swept across the
                    // screen.
                    if( m_InitialPosition.x < worldStartPos - 2)
                    {
                        m_InitialPosition.x = worldEndPos + 10;
                        m_Transform.position = m_InitialPosition;
                    }
                    else
                    {
                        tempPosition.y += m_WingFlapOscillator.Offset * m_WingFlapOscillatorMovementScale;
                        m_RigidBody.MovePosition(tempPosition);
                    }
                }
                else
                {
                    // move straight line
                    Vector3 tempPosition = m_InitialPosition;
				    m_InitialPosition.x -= m_FlySpeed * Time.deltaTime;
				    tempPosition.y += m_WingFlapOscillator.Offset * m_WingFlapOscillatorMovementScale;
				    m_RigidBody.MovePosition(tempPosition);
				    m_RigidBody.MoveRotation( m_DefaultRotation );
				    if( !m_HasDroppedMine && m_ExplodeObject )
				    {
					    // While carried, the mine follows the same bobbing point at its offset.
					    m_ExplodeObjectRigidBody.MovePosition( tempPosition + m_ExplodeTransformOffset );
				    }
                }
			}			
		}
	}
	
	void UpdateOscillators()
	{
		if( m_BeakBottom )
		{ 
			m_BeakChatterOscillator.Update( Time.deltaTime );
			m_BeakTop.localRotation = Quaternion.Euler( 0, 0, m_BeakChatterOscillator.Offset );
			m_BeakBottom.localRotation = Quaternion.Euler( 0, 0, -m_BeakChatterOscillator.Offset + m_BeakBottomInitialRot );
		}
		
		if( m_WingLeft && m_WingRight )
		{
			// Multiplying by the sprite's x scale flips the rotation for wings mirrored with a
			// negative scale.
			m_WingLeft.localRotation = Quaternion.Euler( 0, 0, m_InitialWingLeftRotation + m_WingLeftSprite.scale.x * (m_CurrentWingAngleOffset+m_WingFlapOscillator.Offset) );
			m_WingRight.localRotation = Quaternion.Euler( 0, 0, m_InitialWingRightRotation + m_WingRightSprite.scale.x * (m_CurrentWingAngleOffset+m_WingFlapOscillator.Offset) );
			
			float targetAngleOffset = m_BirdState == BirdState.Chattering ? m_WingsRaisedAngleOffset : 0;
			
			// smoothdamp angle offset
			float dampOffset = 0.1f;
			// Moves 10% of the remaining gap each frame. Example: going from 0 toward 30 it reads
			// 3, then 5.7, then 8.13.
			m_CurrentWingAngleOffset = m_CurrentWingAngleOffset * (1.0f-dampOffset) + targetAngleOffset*(dampOffset);
		}
	
		if( m_FootLeft && m_FootRight )
		{
			m_FootOscillator.Update( Time.deltaTime );
			// The feet swing in opposite directions about the same rest angle, as the beak halves
			// do above.
			m_FootLeft.localRotation = Quaternion.Euler( 0, 0, m_FootOscillator.Offset + m_FootInitialRot );
			m_FootRight.localRotation = Quaternion.Euler( 0, 0, -m_FootOscillator.Offset + m_FootInitialRot );		
		}		
	}
	
	void SetBirdState( BirdState newState )
	{
		if( newState != m_BirdState )
		{
			switch( newState )
			{
				case BirdState.Chattering:
                {
                    // Both pupils must be assigned here, since they are set without a null check.
                    m_BeakChatterOscillator.Active = true;
                    m_FootOscillator.Active = true;
                    m_WingFlapOscillator.Active = true;
                    m_PupilLeft.m_LookType = Pupil.Looktype.SpinAntiClockwise;
                    m_PupilRight.m_LookType = Pupil.Looktype.SpinClockwise;
                    m_PupilRight.m_AllowParentControl = false;
                    break;
                }
                case BirdState.Flying:
                {
					m_BeakChatterOscillator.Active = false;
					m_FootOscillator.Active = false;
					m_WingFlapOscillator.Active = true;

					// Advancing the flap by a random 0 to 10 seconds puts each intro bird at a
					// different point in its flap cycle.
					if (m_IsIntroBird)
					{
						m_WingFlapOscillator.Update(Random.Range(0.0f, 10.0f));
					}
					break;
				}
			}
			
			m_BirdState = newState;
		}
	}

    public override void HandleCollisionEvent( PhysicsObject thisObject, GameObject otherObject, Vector2 position )
    {
        // Feathers burst on the first hit and on every hit by the player's horse, if the
        // controller allows an effect at that x. The angle is measured from straight up to the
        // other body's direction of travel.
        if( !m_HasCollided || otherObject == GameController.SharedController.PlayerHorse.gameObject )
        {
            if( GameController.SharedController.ShouldTriggerParticleEffect( position.x ) )
            {
                float particleAngle = Vector2.Angle( new Vector2( 0, 1 ), otherObject.rigidbody2D ? otherObject.rigidbody2D.velocity.normalized : Vector2.zero );
                ParticleManager.SharedManager.TriggerEffect( s_FeathersEffectIndex, m_Transform.position, Color.white, false, (int)particleAngle );
            }
        }

		if( !m_HasCollided )
		{
			// A mine still carried falls free on the first hit.
			if( !m_HasDroppedMine )
			{
				if( m_ExplodeObjectRigidBody )
				{
					m_ExplodeObjectRigidBody.isKinematic = false;
					m_ExplodeObjectRigidBody.fixedAngle = false;
				}
				m_HasDroppedMine = true;
			}		
			
			m_RigidBody.isKinematic = false;		// use physics engine once we hit stuff
	
			SetBirdState( BirdState.Chattering );
            // Restoring gravity makes the bird fall; with the state now Chattering, Update no
            // longer moves it along its path.
            m_RigidBody.gravityScale = m_DefaultGravityScale;

            if( m_MonkeyHead )
            {
                m_MonkeyHead.SetHeadState( MonkeyHead.MonkeyHeadState.Gasping );
            }

			m_HasCollided = true;
		}	
    }
		
	private void FixedUpdate()
    {
	}		
}
