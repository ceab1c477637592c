/*
 * Drives a 2D runner horse from a single touch input. Update turns the touch edges (pressed, held,
 * released) into control-state changes, jumps, hovers and power-up ticks. FixedUpdate sets
 * horizontal speed, boost and gravity scale, and snaps the wheel onto the ocean or onto island
 * ground gathered by the collision callbacks. Ground contacts are added by OnCollisionStay2D
 * between physics steps and emptied every FixedUpdate, so landing only sees colliders touched
 * since the last step. Power-ups count down in UpdatePowerUp and are undone by EndPowerUp, which
 * ApplyPowerUp and death also call before changing state. The body stays kinematic until
 * SwitchEngineOn, and a hazard death makes it dynamic and leaves Update only watching for the
 * water.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's horse, on the root of each horse prefab next to its Rigidbody2D and wheel
/// CircleCollider2D. Holding accelerates it along the surface it rides, releasing jumps and a touch
/// in the air hovers. It keeps the run's score and power-ups, and dies to hazards.
/// </summary>
public class Horse : MonoBehaviour
{
	/// <summary>
	/// Dead stops all input handling in Update and all landing in FixedUpdate; SetControlState
	/// raises OnHorseStateChange only when the value actually changes.
	/// </summary>
	public enum ControlState
	{
		Default,
		Accelerating,
		Jumping,
		DoubleJumping,
		Falling,
		Dead
	}

	/// <summary>
	/// None means airborne; Update treats any other value as grounded.
	/// </summary>
	public enum SurfaceState
	{
		None,
		Island,
		Ocean
	}

	/// <summary>
	/// UpdatePowerUp drives this cycle: PuffingUp grows PuffScale to 1, then BurpPause and Burp
	/// alternate on presses, then PuffingDown shrinks it to 0 and returns to None.
	/// </summary>
	public enum PuffState
	{
		None,
		PuffingUp,
		Burp,
		BurpPause,
		PuffingDown
	}

	public delegate void HorseEvent();

	public HorseEvent OnHorseStateChange;
	public HorseEvent OnPuffStateChange;
	public HorseEvent OnPowerupApply;

	public bool m_IsEngineOn = false;
	public bool m_HasFinishedGame = false;
	/// <summary>
	/// Set by the Jockey power-up; while true the horse accelerates without being held, and each
	/// press jumps from the ground or hovers in the air.
	/// </summary>
	public bool m_ForceRunning = false;

	public float m_MaxHorizontalVelocity = 20.0f;
	/// <summary>
	/// At a 0.02 s fixed step this adds 0.24 per step, so from rest the horse reaches the 20 cap in
	/// about 1.67 s.
	/// </summary>
	public float m_Acceleration = 12.0f;
	public float m_GroundFriction = 4.0f;
	/// <summary>
	/// A jump at full boost takes off at this speed, one with no boost at half of it.
	/// </summary>
	public float m_JumpVelocity = 16.0f;
	public float m_HoverVelocity = 8.0f;
	public float m_HoverGravityScale = 0.3f;
	/// <summary>
	/// Boost rises by this much per second while accelerating, filling from 0 to 1 in about 1.33 s,
	/// and drains at the same rate under friction.
	/// </summary>
	public float m_BoostBuildRate = 0.75f;
	public float m_CharacterSelectHeightOffset = 0.5f;

	public float m_RocketVelocity = 30.0f;
	public float m_RocketDuration = 4.0f;
	public float m_JockeyDuration = 8.0f;
	public float m_MagnetDuration = 10.0f;
	public float m_PuffDuration = 8.0f;
	/// <summary>
	/// Seconds the balloon takes to grow to full size or shrink back.
	/// </summary>
	public float m_PuffChangeTime = 0.5f;
	public float m_BurpVelocity = 6.0f;
	public float m_BurpTime = 0.2f;
	public float m_PuffGravityScale = 0.3f;
	/// <summary>
	/// Multiplier AddScore uses once SetCoinMultiplierActive has been called; it is never reset
	/// here.
	/// </summary>
	public int m_CoinMultiplierScale = 2;

	/// <summary>
	/// Take-off speed of a death blast, scaled by TriggerExplodeDeath's scale.
	/// </summary>
	public Vector2 m_DeathVelocity = new Vector2(4.0f, 12.0f);
	/// <summary>
	/// Seconds a finished horse coasts before the game is over.
	/// </summary>
	public float m_FinishTime = 3.0f;

	public tk2dSprite m_BodySprite;
	public tk2dSprite m_AccessorySprite;

	private ControlState m_ControlState = ControlState.Default;
	private SurfaceState m_SurfaceState = SurfaceState.None;
	/// <summary>
	/// Keeps the last non-None surface, so it never holds None.
	/// </summary>
	private SurfaceState m_LastValidSurfaceState = SurfaceState.Ocean;
	private PuffState m_PuffState = PuffState.None;
	/// <summary>
	/// Max stands for no active power-up.
	/// </summary>
	private ChestScript.PowerupType m_PowerUpState = ChestScript.PowerupType.Max;

	private Rigidbody2D m_RigidBody;
	private CircleCollider2D m_CircleCollider;
	private PolygonCollider2D m_PolyCollider;
	private Transform m_Head;
	private Transform m_Transform;

	/// <summary>
	/// Ground-layer colliders reported since the last physics step. A collider can appear twice,
	/// which Land tolerates because it keeps only the highest height.
	/// </summary>
	private readonly List<Collider2D> m_GroundContacts = new List<Collider2D>();
	/// <summary>
	/// Last frame's touch, used to find the press and release edges.
	/// </summary>
	private bool m_WasTouching;
	/// <summary>
	/// Allows one hover per time in the air; TakeOff clears it, and so does landing in any state
	/// but Accelerating.
	/// </summary>
	private bool m_HasHovered;
	private bool m_HasExtraLife;
	private bool m_HasHitWater;
	private float m_BoostRatio;
	private float m_PowerUpTimer;
	private float m_PuffTimer;
	private float m_PuffScale;
	private float m_FinishTimer;
	/// <summary>
	/// Counts every take-off, including ForceJump; it is never reset here.
	/// </summary>
	private int m_JumpIndex;
	private int m_Score;
	private int m_CoinMultiplier = 1;
	private int m_SelectedAccessoriesIndex;

	public ControlState CurrentControlState { get { return m_ControlState; } }
	public SurfaceState CurrentSurfaceState { get { return m_SurfaceState; } }
	public SurfaceState LastValidSurfaceState { get { return m_LastValidSurfaceState; } }
	public PuffState CurrentPuffState { get { return m_PuffState; } }
	public ChestScript.PowerupType PowerUpState { get { return m_PowerUpState; } }
	public float PuffScale { get { return m_PuffScale; } }
	public float BoostRatio { get { return m_BoostRatio; } }
	public Vector2 CurrentVelocity { get { return m_RigidBody.velocity; } }
	public bool HasHitWater { get { return m_HasHitWater; } }
	public int JumpIndex { get { return m_JumpIndex; } }
	public int Score { get { return m_Score; } }
	public Transform Head { get { return m_Head; } }
	public Collider2D CircleCollider { get { return m_CircleCollider; } }
	public Collider2D PolyCollider { get { return m_PolyCollider; } }
	public tk2dSprite BodyJellySprite { get { return m_BodySprite; } }

	/// <summary>
	/// Index into the accessory category, plus one; 0 is no accessory. Only owned ones are kept.
	/// </summary>
	public int SelectedAccessoriesIndex
	{
		get { return m_SelectedAccessoriesIndex; }
		set
		{
			// An unowned or out-of-range index falls back to 0, which AccessoryName maps to
			// "none". The sprite is looked up in the head sprite's collection.
			m_SelectedAccessoriesIndex = IsAccessoryAvailable(value) ? value : 0;
			string spriteName = AccessoryName(m_SelectedAccessoriesIndex);
			m_AccessorySprite.SetSprite(m_Head.GetComponent<tk2dSprite>().Collection, spriteName);
			GameController.SharedController.SetAccessoryImage(spriteName, Vector3.one);
		}
	}

	void Awake()
	{
		m_Transform = transform;
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_CircleCollider = GetComponent<CircleCollider2D>();
		m_PolyCollider = GetComponent<PolygonCollider2D>();
		m_Head = GetComponentInChildren<HorseHead>().transform;
		// Kinematic until SwitchEngineOn, so the horse holds still. FixedUpdate returns early
		// while the body is kinematic.
		m_RigidBody.isKinematic = true;
	}

	public float GetDesiredCharacterSelectHeight(Vector3 spawnPosition)
	{
		return spawnPosition.y + m_CharacterSelectHeightOffset;
	}

	public void SwitchEngineOn()
	{
		m_IsEngineOn = true;
		m_RigidBody.isKinematic = false;
	}

	/// <summary>
	/// The end of the course: the horse coasts and the run is finished.
	/// </summary>
	public void SwitchEngineOff()
	{
		m_IsEngineOn = false;
		m_HasFinishedGame = true;
		// The body stays dynamic, and FixedUpdate's friction branch, taken because the engine is
		// off, slows the horse to a stop.
		m_FinishTimer = 0.0f;
	}

	void Update()
	{
		GameController controller = GameController.SharedController;
		// While paused, a touch counts as none, so it cannot start a press.
		bool touching = controller.TouchInProgress && !GameController.IsPaused;
		bool pressed = touching && !m_WasTouching;
		bool released = !touching && m_WasTouching;
		m_WasTouching = touching;

		// The finish timer also runs after death. GameOver is requested only while the state is
		// still Playing.
		if (m_HasFinishedGame)
		{
			m_FinishTimer += Time.deltaTime;
			if (m_FinishTimer > m_FinishTime && GameController.CurrentGameState == GameController.GameState.Playing)
			{
				controller.SetGameState(GameController.GameState.GameOver);
			}
		}

		if (m_ControlState == ControlState.Dead)
		{
			// A dead horse only waits to reach the water; FixedUpdate then sinks it.
			if (!m_HasHitWater && controller.Ocean.HasObjectFallenInWater(m_Transform.position.y))
			{
				m_HasHitWater = true;
			}
			return;
		}

		if (!m_IsEngineOn)
		{
			return;
		}

		// Power-up and puff timers advance only while the engine is on and the horse is alive.
		UpdatePowerUp(pressed);

		bool grounded = m_SurfaceState != SurfaceState.None;
		if (m_ForceRunning)
		{
			if (pressed)
			{
				if (grounded)
				{
					Jump();
				}
				else
				{
					Hover();
				}
			}
		}
		else if (grounded)
		{
			// Holding on the ground accelerates and the jump fires on release, so the boost built
			// while holding sets the jump height.
			if (touching)
			{
				SetControlState(ControlState.Accelerating);
			}
			else if (released && m_ControlState == ControlState.Accelerating)
			{
				Jump();
			}
		}
		else if (pressed && m_PuffState == PuffState.None)
		{
			// No hover while puffed, because presses then drive burps in UpdatePowerUp.
			Hover();
		}
		else if (m_ControlState == ControlState.DoubleJumping && !touching)
		{
			// Letting go ends the hover's lighter gravity.
			SetControlState(ControlState.Falling);
		}
	}

	void FixedUpdate()
	{
		if (m_RigidBody.isKinematic)
		{
			// Clearing here stops contacts gathered while kinematic from being used once the
			// engine starts.
			m_GroundContacts.Clear();
			return;
		}
		float dt = Time.fixedDeltaTime;
		Vector2 velocity = m_RigidBody.velocity;
		bool alive = m_ControlState != ControlState.Dead;

		if (alive && m_PowerUpState == ChestScript.PowerupType.Rocket)
		{
			// The rocket replaces the whole velocity every step, zeroing any vertical speed.
			velocity = new Vector2(m_RocketVelocity, 0.0f);
		}
		else if (alive && m_IsEngineOn && (m_ControlState == ControlState.Accelerating || m_ForceRunning))
		{
			velocity.x = Mathf.Min(velocity.x + m_Acceleration * dt, m_MaxHorizontalVelocity);
			m_BoostRatio = Mathf.Min(m_BoostRatio + m_BoostBuildRate * dt, 1.0f);
		}
		else if (m_SurfaceState != SurfaceState.None || !m_IsEngineOn)
		{
			// Friction applies only on a surface or with the engine off, so speed in the air is
			// kept. At 4 per second and a 0.02 s step, it removes 0.08 per step, taking 5 s to
			// stop from 20; speed never goes below 0.
			velocity.x = Mathf.Max(velocity.x - m_GroundFriction * dt, 0.0f);
			m_BoostRatio = Mathf.Max(m_BoostRatio - m_BoostBuildRate * dt, 0.0f);
		}

		// A dead horse passes through everything and sinks.
		SurfaceState surface = SurfaceState.None;
		// Landing is tested only when not rising, so the step after a jump does not cancel the
		// jump's upward speed.
		if (alive && m_PowerUpState != ChestScript.PowerupType.Rocket && velocity.y <= 0.0f)
		{
			surface = Land(ref velocity, dt);
		}
		// Cleared after Land so the next step sees only fresh contacts.
		m_GroundContacts.Clear();
		SetSurfaceState(surface);

		if (alive && surface == SurfaceState.None && velocity.y <= 0.0f && m_ControlState == ControlState.Jumping)
		{
			SetControlState(ControlState.Falling);
		}
		else if (alive && surface != SurfaceState.None && m_ControlState != ControlState.Accelerating)
		{
			m_HasHovered = false;
			SetControlState(ControlState.Default);
		}

		float gravity = 1.0f;
		// The order sets priority: sinking in water beats the rocket, which beats the puff, which
		// beats the hover; otherwise gravity is normal.
		if (!alive && m_HasHitWater)
		{
			// A dead horse in the water sinks slowly.
			velocity = new Vector2(0.0f, -1.0f);
			gravity = 0.0f;
		}
		else if (m_PowerUpState == ChestScript.PowerupType.Rocket)
		{
			gravity = 0.0f;
		}
		else if (m_PuffState != PuffState.None)
		{
			gravity = m_PuffGravityScale;
		}
		else if (m_ControlState == ControlState.DoubleJumping)
		{
			gravity = m_HoverGravityScale;
		}
		m_RigidBody.gravityScale = gravity;
		m_RigidBody.velocity = velocity;
	}

	/// <summary>
	/// Stands the wheel on the highest surface below it that it has reached this step: the
	/// ocean, or an island's ground collider it touches.
	/// </summary>
	private SurfaceState Land(ref Vector2 velocity, float dt)
	{
		Vector3 position = m_Transform.position;
		// Radius in world units, scaled by the transform's vertical scale.
		float radius = m_CircleCollider.radius * Mathf.Abs(m_Transform.lossyScale.y);
		float bottom = m_Transform.TransformPoint(m_CircleCollider.center).y - radius;
		// Tolerance of 0.25 plus twice this step's fall. At velocity.y -10 and dt 0.02, reach is
		// 0.25 + 0.4 = 0.65.
		float reach = 0.25f - velocity.y * dt * 2.0f;

		SurfaceState surface = SurfaceState.None;
		float groundY = float.MinValue;
		float oceanY = GameController.SharedController.Ocean.GetHeightAtPoint(position.x, false);
		if (bottom <= oceanY + reach)
		{
			surface = SurfaceState.Ocean;
			groundY = oceanY;
		}
		foreach (Collider2D ground in m_GroundContacts)
		{
			float height = GroundHeight(ground, position.x);
			// An island wins only if it is higher than the best found so far, and the wheel bottom
			// is at most reach above it and no more than 1 below it. A wheel sunk deeper than 1 is
			// therefore not pulled up.
			if (height > groundY && bottom <= height + reach && bottom >= height - 1.0f)
			{
				surface = SurfaceState.Island;
				groundY = height;
			}
		}
		if (surface != SurfaceState.None)
		{
			// Shifts the body by groundY - bottom so the wheel's bottom sits exactly on the
			// surface.
			m_Transform.position = new Vector3(position.x, position.y + groundY - bottom, position.z);
			velocity.y = 0.0f;
		}
		return surface;
	}

	/// <summary>
	/// Non-edge colliders use the top of their bounds. Edge colliders interpolate along the segment
	/// containing x, taking only segments that run left to right; points (0,0) and (4,2) at x=1
	/// give 0.5. When x lies outside every segment it returns float.MinValue, which never beats
	/// groundY in Land.
	/// </summary>
	private static float GroundHeight(Collider2D ground, float x)
	{
		EdgeCollider2D edge = ground as EdgeCollider2D;
		if (edge == null || edge.points.Length < 2)
		{
			return ground.bounds.max.y;
		}
		Vector3 previous = edge.transform.TransformPoint(edge.points[0]);
		for (int i = 1; i < edge.points.Length; ++i)
		{
			Vector3 next = edge.transform.TransformPoint(edge.points[i]);
			if (x >= previous.x && x <= next.x && next.x > previous.x)
			{
				return Mathf.Lerp(previous.y, next.y, (x - previous.x) / (next.x - previous.x));
			}
			previous = next;
		}
		return float.MinValue;
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		// Forwarded so the step on which contact begins also counts.
		OnCollisionStay2D(collision);
	}

	void OnCollisionStay2D(Collision2D collision)
	{
		if (collision.gameObject.layer == GameController.s_GroundLayer)
		{
			m_GroundContacts.Add(collision.collider);
		}
	}

	private void Jump()
	{
		Vector2 velocity = m_RigidBody.velocity;
		// With m_JumpVelocity 16, no boost gives 8, boost 0.5 gives 12 and full boost gives 16.
		velocity.y = m_JumpVelocity * (0.5f + 0.5f * m_BoostRatio);
		m_RigidBody.velocity = velocity;
		TakeOff();
		SFXManager.SharedManager.m_JumpSound.Play(SFXManager.SharedManager.SFXVolume);
	}

	private void TakeOff()
	{
		++m_JumpIndex;
		m_HasHovered = false;
		// The surface is cleared at once, so Update treats the horse as airborne before the next
		// physics step.
		SetSurfaceState(SurfaceState.None);
		SetControlState(ControlState.Jumping);
	}

	/// <summary>
	/// The double jump: once per time in the air, it lifts the horse and lightens it while held.
	/// </summary>
	private void Hover()
	{
		if (m_HasHovered)
		{
			return;
		}
		m_HasHovered = true;
		Vector2 velocity = m_RigidBody.velocity;
		// Max keeps a faster rise; a falling horse is given 8 upward.
		velocity.y = Mathf.Max(velocity.y, m_HoverVelocity);
		m_RigidBody.velocity = velocity;
		SetControlState(ControlState.DoubleJumping);
		SFXManager.SharedManager.m_HoverSound.Play(SFXManager.SharedManager.SFXVolume);
	}

	public void ForceJump(Vector2 force)
	{
		Vector2 velocity = m_RigidBody.velocity;
		// Vertical speed is zeroed first, so the launch does not depend on how fast the horse was
		// falling.
		velocity.y = 0.0f;
		m_RigidBody.velocity = velocity;
		m_RigidBody.AddForce(force, ForceMode2D.Impulse);
		TakeOff();
	}

	private void SetControlState(ControlState state)
	{
		if (m_ControlState != state)
		{
			m_ControlState = state;
			if (OnHorseStateChange != null)
			{
				OnHorseStateChange();
			}
		}
	}

	private void SetSurfaceState(SurfaceState state)
	{
		m_SurfaceState = state;
		if (state != SurfaceState.None)
		{
			m_LastValidSurfaceState = state;
		}
	}

	private void SetPuffState(PuffState state)
	{
		if (m_PuffState != state)
		{
			m_PuffState = state;
			// The timer restarts on every change, so m_PuffTimer measures time spent in the
			// current state.
			m_PuffTimer = 0.0f;
			if (OnPuffStateChange != null)
			{
				OnPuffStateChange();
			}
		}
	}

	//////////////////////////////////////////////////////////////////
	//  Purpose:    Starts a timed power-up; the same one again while
	//              it runs changes nothing.
	//////////////////////////////////////////////////////////////////
	public void ApplyPowerUp(ChestScript.PowerupType type)
	{
		// The same type again neither restarts nor extends its timer.
		if (type == m_PowerUpState || type == ChestScript.PowerupType.Max || m_ControlState == ControlState.Dead)
		{
			return;
		}
		// Undoes the previous power-up first; if it was Balloon, the horse starts deflating while
		// the new one runs.
		EndPowerUp();
		m_PowerUpState = type;
		switch (type)
		{
		case ChestScript.PowerupType.Rocket:
			m_PowerUpTimer = m_RocketDuration;
			SFXManager.SharedManager.PlayRocketAttachSound();
			SFXManager.SharedManager.PlayRocketPowerupSound();
			break;
		case ChestScript.PowerupType.Jockey:
			m_PowerUpTimer = m_JockeyDuration;
			m_ForceRunning = true;
			break;
		case ChestScript.PowerupType.Magnet:
			m_PowerUpTimer = m_MagnetDuration;
			GameController.SharedController.m_LightningBolts.gameObject.SetActive(true);
			break;
		case ChestScript.PowerupType.Balloon:
			m_PowerUpTimer = m_PuffDuration;
			SFXManager.SharedManager.m_HorseInflateStart.Play(SFXManager.SharedManager.SFXVolume);
			SetPuffState(PuffState.PuffingUp);
			break;
		}
		if (OnPowerupApply != null)
		{
			OnPowerupApply();
		}
	}

	private void UpdatePowerUp(bool pressed)
	{
		float dt = Time.deltaTime;
		// This timer runs every frame, even in None; only the states below read it.
		m_PuffTimer += dt;
		switch (m_PuffState)
		{
		case PuffState.PuffingUp:
			// With a change time of 0.5, at 0.25 s the scale is 0.5.
			m_PuffScale = Mathf.Min(m_PuffTimer / m_PuffChangeTime, 1.0f);
			if (m_PuffTimer >= m_PuffChangeTime)
			{
				SetPuffState(PuffState.BurpPause);
			}
			break;
		case PuffState.BurpPause:
			if (pressed)
			{
				Vector2 velocity = m_RigidBody.velocity;
				// A burp lifts the horse to at least m_BurpVelocity upward and keeps any faster
				// rise.
				velocity.y = Mathf.Max(velocity.y, m_BurpVelocity);
				m_RigidBody.velocity = velocity;
				SetPuffState(PuffState.Burp);
			}
			break;
		case PuffState.Burp:
			if (m_PuffTimer >= m_BurpTime)
			{
				SetPuffState(PuffState.BurpPause);
			}
			break;
		case PuffState.PuffingDown:
			// With a change time of 0.5, at 0.25 s the scale is 0.5; at 0.5 s it reaches 0 and the
			// cycle ends.
			m_PuffScale = Mathf.Max(1.0f - m_PuffTimer / m_PuffChangeTime, 0.0f);
			if (m_PuffScale <= 0.0f)
			{
				SetPuffState(PuffState.None);
			}
			break;
		}

		if (m_PowerUpState != ChestScript.PowerupType.Max)
		{
			// EndPowerUp resets the state to Max, so the countdown stops.
			m_PowerUpTimer -= dt;
			if (m_PowerUpTimer <= 0.0f)
			{
				EndPowerUp();
			}
		}
	}

	private void EndPowerUp()
	{
		switch (m_PowerUpState)
		{
		case ChestScript.PowerupType.Jockey:
			m_ForceRunning = false;
			break;
		case ChestScript.PowerupType.Magnet:
			GameController.SharedController.m_LightningBolts.gameObject.SetActive(false);
			break;
		case ChestScript.PowerupType.Balloon:
			SFXManager.SharedManager.m_HorseInflateStop.Play(SFXManager.SharedManager.SFXVolume);
			SetPuffState(PuffState.PuffingDown);
			break;
		}
		m_PowerUpState = ChestScript.PowerupType.Max;
	}

	public void SetCoinMultiplierActive()
	{
		m_CoinMultiplier = m_CoinMultiplierScale;
	}

	/// <summary>
	/// One hazard's hit is shrugged off.
	/// </summary>
	public void ActivateExtraLife()
	{
		m_HasExtraLife = true;
	}

	public void AddScore(int amount)
	{
		// An amount of 5 with the multiplier at 2 adds 10.
		m_Score += amount * m_CoinMultiplier;
		GameController.SharedController.m_ScoreText.text = "x " + m_Score;
	}

	/// <summary>
	/// A level object broke; the horse keeps no count of it.
	/// </summary>
	public void OnObjectBroken()
	{
	}

	/// <summary>
	/// A balloon popped; the horse keeps no count of it.
	/// </summary>
	public void OnBalloonPopped()
	{
	}

	//////////////////////////////////////////////////////////////////
	//  Purpose:    Kills the horse with a blast scaled by forceScale,
	//              unless invincibility or an extra life saves it. A
	//              dead horse is only thrown again (the bomb bounce).
	//////////////////////////////////////////////////////////////////
	public void TriggerExplodeDeath(bool isExplosion, float forceScale)
	{
		GameController controller = GameController.SharedController;
		// Computed before any check: the current horizontal speed is kept with the blast added,
		// and the vertical speed is replaced. At vx 10 and scale 1 this gives (14, 12).
		Vector2 blast = new Vector2(m_RigidBody.velocity.x + m_DeathVelocity.x * forceScale, m_DeathVelocity.y * forceScale);
		if (m_ControlState == ControlState.Dead)
		{
			// A dead horse not yet in the water is thrown again; once in the water it is left
			// alone.
			if (!m_HasHitWater)
			{
				m_RigidBody.velocity = blast;
			}
			return;
		}
		if (controller.InvincibilityEnabled)
		{
			return;
		}
		if (m_HasExtraLife)
		{
			// The extra life is used up and the hit has no other effect.
			m_HasExtraLife = false;
			return;
		}

		// Ends the power-up first so Jockey running and Magnet bolts are undone, then turns the
		// engine off so Update stops reading input.
		EndPowerUp();
		m_IsEngineOn = false;
		// Made dynamic even if the horse dies before its engine started, so the blast can move it.
		m_RigidBody.isKinematic = false;
		m_RigidBody.velocity = blast;
		SetSurfaceState(SurfaceState.None);
		SetControlState(ControlState.Dead);
		if (isExplosion)
		{
			SFXManager.SharedManager.m_ExplosionSound.Play(SFXManager.SharedManager.SFXVolume);
		}
		SFXManager.SharedManager.m_DeadStart.Play(SFXManager.SharedManager.SFXVolume);
		controller.TriggerDeathPause();
		if (controller.OnGameStateChanged != null)
		{
			controller.OnGameStateChanged();
		}
	}

	/// <summary>
	/// A blast the horse did not touch kills it only inside its radius.
	/// </summary>
	public void TestExplosionDeath(Vector3 position, float radius)
	{
		// Converting to Vector2 drops z, and comparing squared lengths avoids a square root.
		Vector2 offset = m_Transform.position - position;
		if (offset.sqrMagnitude <= radius * radius)
		{
			TriggerExplodeDeath(true, 1.0f);
		}
	}

	public void SelectAccessoryLeft()
	{
		StepAccessory(-1);
	}

	public void SelectAccessoryRight()
	{
		StepAccessory(1);
	}

	private void StepAccessory(int direction)
	{
		// The extra slot is index 0, "none". With 3 accessories count is 4, and stepping left from
		// 0 gives (0 - 1 + 4) % 4 = 3. The loop always ends because index 0 is always available.
		int count = CurrencyStoreAssets.ACCESSORY_CATEGORY.GoodItemIds.Count + 1;
		int index = m_SelectedAccessoriesIndex;
		do
		{
			index = (index + direction + count) % count;
		}
		while (!IsAccessoryAvailable(index));
		SelectedAccessoriesIndex = index;
	}

	public int GetNumAvailableAccessories()
	{
		int count = 0;
		// Runs up to and including Count because indices are offset by one, with slot 0 always
		// counted.
		for (int i = 0; i <= CurrencyStoreAssets.ACCESSORY_CATEGORY.GoodItemIds.Count; ++i)
		{
			if (IsAccessoryAvailable(i))
			{
				++count;
			}
		}
		return count;
	}

	private static bool IsAccessoryAvailable(int index)
	{
		List<string> ids = CurrencyStoreAssets.ACCESSORY_CATEGORY.GoodItemIds;
		// Index 0 is always available; any other index needs a positive balance of the item at
		// index - 1.
		return index == 0 || (index > 0 && index <= ids.Count && Soomla.Store.StoreInfo.GetItemByItemId(ids[index - 1]).GetBalance() > 0);
	}

	private static string AccessoryName(int index)
	{
		return index == 0 ? "none" : CurrencyStoreAssets.ACCESSORY_CATEGORY.GoodItemIds[index - 1];
	}
}
