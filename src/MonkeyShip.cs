/*
 * Runs the monkey ship as a state machine. Update advances the current state, and named events
 * from ScriptedCameraSequence ("approach", "jump", "escape", "reset") switch states and show or
 * hide parts. In the intro the ship slows as it nears a set point, a monkey arcs onto a target and
 * bounces, then the ship escapes to the right and deactivates off screen. In TrackPlayer it holds
 * a set distance ahead of the player and, once an extra offset has shrunk to zero, starts its coin
 * or mine emitter according to m_BoatType. SetBoatState resets the state timer and stops both
 * emitters on entering IntroEscaping. Every frame a separate physics body is moved to follow the
 * transform.
 */
using UnityEngine;

public class MonkeyShip : MonoBehaviour 
{
    public enum BoatState
    {
        Idle,
        IntroApproaching,
        MonkeyJumping,
        IntroEscaping,
        TrackPlayer
    }

    public enum BoatType
    {
        Chest,
        Mines,
        Cannon
    }

    public Transform    m_IntroShipPosition;
    public float        m_IntroApproachSpeed;
    public float        m_IntroEscapeSpeed;
    
    public Transform    m_UniCaptured;

    public Transform    m_MonkeyJumpTargetPosition;
    /// <summary>
    /// Seconds for the jump arc, then for the landing bounce, and the bounce's depth.
    /// </summary>
    public float        m_JumpTime = 1.0f;
    public float        m_BounceTime = 0.25f;
    public float        m_BounceHeight = 0.5f;

    public Transform    m_JumpMonkey;
    public Transform    m_JumpArms;
    public Transform    m_BoatArms;
    public Transform    m_RockArms;
    public Cannon       m_Cannon;
    public MonkeyHead   m_JumpMonkeyHead;
    public Transform    m_ChestMonkey;
    public Transform    m_BoomboxMonkey;
    public Transform    m_ChestMonkeyAlternativePosition;

    public Transform    m_Chest;
    public Transform    m_TrapDoor;
    public CoinEmitter  m_PhysicsCoinEmitter;
    public MineEmitter  m_MineEmitter;
    public BoatType     m_BoatType;

    public ParticleSystem m_ChestParticleSystem;

    public Oscillator   m_IntroEscapeOscillator;
    public float        m_IntroEscapeBaseAngle;

    public float        m_TrackingXOffset;
    public float        m_TrackingAdditionalOffset;
    /// <summary>
    /// Fixed world y the ship holds while tracking the player.
    /// </summary>
    public float        m_TrackPlayerYPosition = 2.62f;

    public float        m_JumpHeight;

    /// <summary>
    /// Seconds spent in TrackPlayer before the ship escapes.
    /// </summary>
    public float        m_RemainingDuration;

    OceanObject         m_OceanObject;

    Transform           m_Transform;

    Vector3             m_InitialPosition;
    Vector3             m_InitialJumpMonkeyPosition;
    Vector3             m_JumpMonkeyStartPosition;
    Vector3             m_ChestMonkeyStartPosition;

    Rigidbody2D         m_RigidBody;

    public Rigidbody2D  m_PhysicsBody;
    public Vector3      m_ShipPhysicsOffset;

    public BoatState    m_BoatState;
    /// <summary>
    /// Seconds spent in the current state; SetBoatState resets it to zero.
    /// </summary>
    public float        m_StateTimer;

    public Transform CachedTransform
    {
        get { return m_Transform; }
    }
    
    void Awake()
    {
        m_Transform                      = transform;
        // The start position is kept so the "reset" event can put the ship back.
        m_InitialPosition                = m_Transform.position;
        m_InitialJumpMonkeyPosition      = m_JumpMonkey.transform.localPosition;
        m_ChestMonkeyStartPosition       = m_ChestMonkey.transform.localPosition;
        m_RockArms.gameObject.SetActive(false);
        m_Chest.gameObject.SetActive(false);
        m_OceanObject                    = GetComponent<OceanObject>();
        // Subscribes to a static event; OnDestroy removes this handler.
        ScriptedCameraSequence.OnScriptedCameraSequenceEvent += OnScriptedEvent;
        m_RigidBody                      = GetComponent<Rigidbody2D>();
    }

    void OnDisable()
    {
        // Turns off the boat wake and hides the separate physics body while the ship is inactive.
        GameController.SharedController.Ocean.EnableWake(WakeType.Boat, 0.0f, false, 0.0f);
        if (m_PhysicsBody)
        {
            m_PhysicsBody.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        ScriptedCameraSequence.OnScriptedCameraSequenceEvent -= OnScriptedEvent;
    }

    public void Update()
    {
        m_StateTimer += Time.deltaTime;

        switch (m_BoatState)
        {
            case BoatState.TrackPlayer:
                // OceanObject is switched off while this state sets the position directly.
                m_OceanObject.enabled = false;
                Vector3 rPos           = m_Transform.position;
                // x = player x + default camera width + both offsets: player 100, width 18, offset
                // 2 and extra 6 give 126.
                rPos.x                 = GameController.CurrentPlayerPosition.x + GameController.SharedController.DefaultCameraWidth + m_TrackingXOffset + m_TrackingAdditionalOffset;
                rPos.y                 = m_TrackPlayerYPosition;
                m_Transform.position   = rPos;
                GameController.SharedController.Ocean.EnableWake(WakeType.Boat, m_Transform.position.x, true, 0.25f);
                m_IntroEscapeOscillator.Update(Time.deltaTime);
                m_Transform.localEulerAngles = new Vector3 (0.0f, 0.0f, m_IntroEscapeBaseAngle + m_IntroEscapeOscillator.Offset);

                // Leaves tracking when its time runs out or the player's horse is dead.
                if (m_StateTimer > m_RemainingDuration || GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead)
                {
                    SetBoatState(BoatState.IntroEscaping);
                }

                if (m_TrackingAdditionalOffset > 0.0f)
                {
                    // The extra offset shrinks by 6 units per second, so 6 reaches 0 in one
                    // second. The emitter starts only on the frame it reaches zero, and only if
                    // the game is then Playing.
                    m_TrackingAdditionalOffset = Mathf.Max(0.0f, m_TrackingAdditionalOffset - Time.deltaTime * 6.0f);
                    if (m_TrackingAdditionalOffset <= 0.0f && GameController.CurrentGameState == GameController.GameState.Playing)
                    {
                        if (m_BoatType == BoatType.Chest)
                        {
                            m_PhysicsCoinEmitter.m_CoinEmitterActive = true;
                        }
                        else if (m_BoatType == BoatType.Mines)
                        {
                            m_MineEmitter.m_MineEmitterActive = true;
                        }
                    }
                }
                break;

            case BoatState.IntroApproaching:
                Vector3 toPosition = m_IntroShipPosition.position;
                Vector3 fromPosition = m_Transform.position;
                // Speed is proportional to the remaining distance divided by 10, so the ship slows
                // as it nears the target; 20 units away gives twice m_IntroApproachSpeed. Min
                // stops it from passing the target.
                float speed = m_IntroApproachSpeed * ((toPosition.x - fromPosition.x)/10.0f);
                fromPosition.x = Mathf.Min(toPosition.x,fromPosition.x + speed * Time.deltaTime);
                m_Transform.position = fromPosition;
                break;

            case BoatState.MonkeyJumping:
                Vector3 targetPosition = m_MonkeyJumpTargetPosition.position;
                // Eased progress from 0 to 1 over m_JumpTime.
                float ratio = MathHelpers.EaseValueIn(Mathf.Clamp01(m_StateTimer/m_JumpTime),1.0f);
                Vector3 jumpMonkeyPosition = m_JumpMonkeyStartPosition;
                jumpMonkeyPosition.x = m_JumpMonkeyStartPosition.x + (targetPosition.x - m_JumpMonkeyStartPosition.x) * ratio;
                jumpMonkeyPosition.y = m_JumpMonkeyStartPosition.y + (targetPosition.y - m_JumpMonkeyStartPosition.y) * ratio;
                // A straight line from start to target plus a sine arc that peaks at m_JumpHeight
                // halfway and returns to zero at the end.
                jumpMonkeyPosition.y += Mathf.Sin(Mathf.PI * ratio) * m_JumpHeight;
                // After landing, the head and arms switch on every frame, and the monkey dips
                // below the target by up to m_BounceHeight and comes back over m_BounceTime; half
                // a bounce time after landing the unclamped input is 0.5.
                if (ratio >= 1.0f)
                {
                    m_JumpMonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Evil);
                    m_RockArms.gameObject.SetActive(true);
                    m_JumpArms.gameObject.SetActive(false);
                    float bounceRatio = MathHelpers.EaseValueOut(Mathf.Clamp01((m_StateTimer - m_JumpTime)/m_BounceTime),1.0f);
                    jumpMonkeyPosition.y = targetPosition.y - Mathf.Sin(bounceRatio * Mathf.PI) * m_BounceHeight;
                }
                m_JumpMonkey.position = jumpMonkeyPosition;
                break;

            case BoatState.IntroEscaping:
                Vector3 currentPos = m_Transform.position;
                // Base escape speed, raised by half if the player is dead.
                float mov = m_IntroEscapeSpeed;
                if (GameController.SharedController.PlayerHorse != null && GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead)
                {
                    mov *= 1.5f;
                }

                if (GameController.CurrentGameState == GameController.GameState.Playing ||
                    GameController.CurrentGameState == GameController.GameState.GameOver)
                {
                    // During play or game over the speed drops by 5 but stays at least twice the
                    // horse's x velocity: speed 8 and a horse at 4 give max(3, 8) = 8.
                    mov -= 5.0f;
                    mov = Mathf.Max(mov, GameController.SharedController.PlayerHorse.CurrentVelocity.x * 2.0f);
                    GameController.SharedController.Ocean.EnableWake(WakeType.Boat, m_Transform.position.x, true, 0.25f);

                    // The ship deactivates once it is a full camera width right of the camera's x,
                    // which is half a screen past the right edge.
                    if (m_Transform.position.x > GameController.SharedController.GameCameraTransform.position.x + GameController.SharedController.CameraWidth)
                    {
                        gameObject.SetActive (false);
                    }
                }
                else
                {
                    GameController.SharedController.Ocean.EnableWake(WakeType.Boat, m_Transform.position.x, true, 1.0f);
                }

                currentPos.x = currentPos.x + mov * Time.deltaTime;
                m_Transform.position = currentPos;
                m_IntroEscapeOscillator.Update(Time.deltaTime);
                m_Transform.localEulerAngles = new Vector3 (0.0f, 0.0f, m_IntroEscapeBaseAngle + m_IntroEscapeOscillator.Offset);
                break;
        }

        // Runs in every state, Idle included, so the physics body always follows the ship at
        // m_ShipPhysicsOffset; MoveRotation takes the z angle in degrees.
        m_PhysicsBody.MovePosition(m_Transform.position + m_ShipPhysicsOffset);
        m_PhysicsBody.MoveRotation(m_Transform.eulerAngles.z);
    }

    void OnScriptedEvent (string eventName)
    {
        switch (eventName)
        {
            case "approach":
                SetBoatState(BoatState.IntroApproaching);
                m_UniCaptured.gameObject.SetActive(false);
                m_OceanObject.enabled = true;
                break;

            case "jump":
                SetBoatState(BoatState.MonkeyJumping);
                // The monkey's world position at the jump's start is the origin of the arc.
                m_JumpMonkeyStartPosition = m_JumpMonkey.transform.position;
                m_BoatArms.gameObject.SetActive(false);
                m_JumpArms.gameObject.SetActive(true);
                break;

            case "escape":
                SetBoatState(BoatState.IntroEscaping);
                m_UniCaptured.gameObject.SetActive(true);
                m_BoatArms.gameObject.SetActive(true);
                m_JumpArms.gameObject.SetActive(false);
                m_Chest.gameObject.SetActive(true);
                m_JumpMonkey.localPosition = m_InitialJumpMonkeyPosition;
                m_ChestMonkey.transform.position = m_ChestMonkeyAlternativePosition.transform.position;
                // A static flag on MonkeyHead, shared by all heads.
                MonkeyHead.sm_IsSomethingFunny = true;
                m_OceanObject.enabled = false;
                break;

            case "reset":
                SetBoatState(BoatState.Idle);
                m_Transform.position = m_InitialPosition;
                m_JumpMonkey.localPosition = m_InitialJumpMonkeyPosition;
                m_ChestMonkey.transform.localPosition = m_ChestMonkeyStartPosition;
                if (m_RockArms)
                {
                    m_RockArms.gameObject.SetActive(false);
                }
                
                m_JumpArms.gameObject.SetActive(false);
                m_BoatArms.gameObject.SetActive(true);
                m_Chest.gameObject.SetActive(false);
                m_JumpMonkeyHead.SetHeadState(MonkeyHead.MonkeyHeadState.Normal);
                MonkeyHead.sm_IsSomethingFunny = false;

                GameController.SharedController.Ocean.EnableWake(WakeType.Boat, 0.0f, false, 0.0f);
                break;
        }
    }

    void SetBoatState(BoatState newState)
    {
        // Setting the same state again does nothing, so the timer does not restart.
        if (newState != m_BoatState)
        {
            switch (newState)
            {
                // Entering IntroEscaping turns off both emitters, whatever the boat type.
                case BoatState.IntroEscaping:
                    m_PhysicsCoinEmitter.m_CoinEmitterActive = false;
                    m_MineEmitter.m_MineEmitterActive = false;
                    break;
            }

            m_BoatState = newState;
            m_StateTimer = 0.0f;
        }
    }
}
