/*
 * A balloon that bobs on a kinematic path while its distance joint holds a connected body, and
 * floats upward under force once it doesn't. Awake caches components and the transform of the
 * attached monkey, puffer fish or mine. OnEnable resets the physics, puts the bob at a random
 * phase and picks a random colour. Update redraws the string between the balloon and the attached
 * object. Any collision or trigger pops it: a sound, tinted particles, a hit pause if the player
 * horse hit it, then the balloon deactivates and the attached object is told to fall. InitClass
 * must run before any pop so that the effect index is set.
 */
using UnityEngine;

[RequireComponent( typeof(Rigidbody2D) )]
public class Balloon : MonoBehaviour 
{
	public Vector2				m_UpwardsForce;
	public Oscillator 			m_ForceOscillator;
	public bool					m_TestExplode;
	public BalloonMonkey		m_AttachedMonkey;
	public PufferFish			m_AttachedPufferFish;
	public ExplodeScript		m_AttachedMine;
	public LineRenderer			m_LineRenderer;			// The line renderer that renders the balloon string. this is also parented to the horse
	public Vector3				m_StringOffset;			// The offset from the balloon to the tip of the string
	public Vector3				m_AttachObjectStringOffset;			// The offset from the attached object to the end of the string

	
	DistanceJoint2D				m_DistanceJoint;
	public DistanceJoint2D		DistanceJoint
	{
		get {return m_DistanceJoint;}
	}
	Rigidbody2D					m_RigidBody;
	Collider2D					m_Collider;
	tk2dSprite					m_Sprite;
	Transform					m_Transform;
	Transform					m_StringTransform;			// The transform to render the string in the same space as (horse transform)
	Transform					m_AttachedObjectTransform;		// The object that the balloon is attached to
	
	Vector3						m_InitialPosition;
	
	Color						m_ParticleColor = Color.white;
	
	/// <summary>
	/// The sprite IDs are static, so they are looked up from one balloon's sprite collection and
	/// shared by every balloon.
	/// </summary>
	static int					sm_RedBalloonSprite;
	static int					sm_BlueBalloonSprite;
	static int					sm_GreenBalloonSprite;
	static bool					sm_HasInitializedColors;

	/// <summary>
	/// Stays 0 until InitClass looks up the explosion effect.
	/// </summary>
	static int s_BalloonExplodeEffectIndex = 0;
	
	void Awake()
	{
		m_Transform = transform;
		m_Sprite = GetComponent<tk2dSprite>();
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_DistanceJoint = GetComponent<DistanceJoint2D>();
		m_Collider = collider2D;
		
		if(!sm_HasInitializedColors)
		{
			InitColors();
		}
		
		// Cache some transforms
		if(m_AttachedPufferFish)
		{
			m_AttachedObjectTransform = m_AttachedPufferFish.transform;
		}
		
		if(m_AttachedMine)
		{
			m_AttachedObjectTransform = m_AttachedMine.transform;
		}
		
		// The checks run in this order, so if several are set the monkey wins, then the mine, then
		// the puffer fish.
		if(m_AttachedMonkey)
		{
			m_AttachedObjectTransform = m_AttachedMonkey.transform;
		}
		
		if(m_LineRenderer)
		{
			m_StringTransform = m_LineRenderer.transform;
		}
	}
	
	void InitColors()
	{
		sm_RedBalloonSprite = m_Sprite.Collection.GetSpriteIdByName("balloonRed");
		sm_GreenBalloonSprite = m_Sprite.Collection.GetSpriteIdByName("balloonGreen");
		sm_BlueBalloonSprite = m_Sprite.Collection.GetSpriteIdByName("balloonBlue");
	}

	public static void InitClass() 
	{
		string balloonExplosionEffectID = "Balloon Explosion";
		s_BalloonExplodeEffectIndex = ParticleManager.SharedManager.GetEffectIndex(balloonExplosionEffectID.GetHashCode());
	}
	
	void OnEnable()
	{
		m_Collider.enabled = true;
		m_DistanceJoint.enabled = true;
		m_Transform.localEulerAngles = Vector3.zero;
		m_RigidBody.velocity = Vector2.zero;
		m_RigidBody.angularVelocity = 0;
		// Kept as the centre of the bob in FixedUpdate, so a reused balloon bobs around wherever
		// it was when enabled.
		m_InitialPosition = m_Transform.position;
		// Kinematic while tethered so that MovePosition drives it; FixedUpdate makes it dynamic
		// once the joint no longer holds a body.
		m_RigidBody.isKinematic = true;
		
		// Advances the oscillator by a random 0 to 60 seconds so that balloons enabled together
		// don't bob in step.
		m_ForceOscillator.Update(Random.Range(0f,60f));

		// The integer Range leaves out its upper bound, so cases 0, 1 and 2 are equally likely,
		// and the particle colour matches the sprite.
		switch(Random.Range(0,3))
			{
			case 0:
				m_Sprite.SwapSprite(sm_RedBalloonSprite);
				m_ParticleColor = Color.red;
				break;
			case 1:
				m_Sprite.SwapSprite(sm_GreenBalloonSprite);
				m_ParticleColor = new Color32(100,236,44,255);
				break;
			case 2:
				m_Sprite.SwapSprite(sm_BlueBalloonSprite);
				m_ParticleColor = new Color32(23,179,255,255);
				break;
			}
	}
	
	void Update()
	{
		if(m_DistanceJoint.enabled && m_AttachedObjectTransform && m_StringTransform)
		{
			// Each end goes to world space and then into the string transform's local space, so
			// the line joins the two offset points.
			m_LineRenderer.SetPosition(0, m_StringTransform.InverseTransformPoint( m_Transform.TransformPoint(m_StringOffset) ) );
			m_LineRenderer.SetPosition(1, m_StringTransform.InverseTransformPoint( m_AttachedObjectTransform.TransformPoint(m_AttachObjectStringOffset) ) );
		}
	}
	
	void FixedUpdate () 
	{
		if(m_DistanceJoint.connectedBody && m_DistanceJoint.enabled)
		{
			m_ForceOscillator.Update(Time.fixedDeltaTime);
			
			Vector3 position = m_InitialPosition;
			// For example, an Offset of 0.5 places the balloon 0.5 units above m_InitialPosition.
			position.y += m_ForceOscillator.Offset;
			m_RigidBody.MovePosition(position);
		}
		else
		{
			// The force added each step is m_UpwardsForce scaled by fixedDeltaTime.
			m_RigidBody.isKinematic = false;
			m_RigidBody.AddForce( m_UpwardsForce * Time.fixedDeltaTime ) ;
		}
	}
	
	void OnCollisionEnter2D( Collision2D collision )
	{
		HandleCollision(collision.gameObject);		
	}
	
	void OnTriggerEnter2D( Collider2D collision )
	{
		HandleCollision(collision.gameObject);
	}
	
	void HandleCollision( GameObject gameObject )
	{
		// Only a hit from the player horse asks for a hit pause; any other object still pops the
		// balloon.
		if(gameObject == GameController.SharedController.PlayerHorse.gameObject)
		{
			Explode(true);
		}
		else
		{
			Explode(false);
		}
	}
	
	void Explode(bool triggerHitPause)
	{
		if(GameController.SharedController)
		{
			// The pan is computed from the balloon's x position.
			float pan = GameController.SharedController.CalculateSoundPan( m_Transform.position.x );
			SFXManager.SharedManager.m_BalloonPopSound.Play( SFXManager.SharedManager.SFXVolume,  pan, null);
			
			ParticleManager.SharedManager.TriggerEffect(s_BalloonExplodeEffectIndex, m_Transform.position, m_ParticleColor, false, 0);
			if(triggerHitPause)
			{
				GameController.SharedController.TriggerHitPause(true);
			}
		}

		GameController.SharedController.PlayerHorse.OnBalloonPopped();
		m_Collider.enabled = false;
		// Deactivating stops further collisions; OnEnable turns the collider and joint back on
		// when the balloon is reused.
		gameObject.SetActive(false);
		
		if(m_AttachedMonkey)
		{
			m_AttachedMonkey.TriggerMonkeyFall();
		}

		if(m_AttachedPufferFish)
		{
			m_AttachedPufferFish.TriggerPufferFishFall();
		}
		
		if(m_AttachedMine)
		{
			m_AttachedMine.TriggerFall();
		}
	}


}
