/// <summary>
/// Runs a monkey head's expression state machine and the head's motion. SetHeadState handles every
/// change: it swaps the mouth sprite, starts or stops the laugh sound and oscillator, and raises
/// OnMonkeyHeadStateChanged, which MonkeyEyes listens to. Each Update first runs UpdateState, where
/// timers cycle Normal, Grinning and Laughing, then places the head from its initial local position
/// plus the laugh bob and any hide or pop-up offset, and finally UpdateAngle levels or eases the
/// rotation. The static sm_IsSomethingFunny is shared by every head and shortens their waits before
/// laughing.
/// </summary>
public class MonkeyHead : UnityEngine.MonoBehaviour 
{
    public enum MonkeyType
    {
        Default = 0,
        Boat = 1,
        Flying = 2,
        Balloon = 3,
        Tree = 4,
        Hanging = 5,
        Tutorial = 6
    }
    public enum MonkeyHeadState
    {
        Normal = 0,
        Grinning = 1,
        Evil = 2,
        Laughing = 3,
        Gasping = 4
    }
    public enum MouthState
    {
        mouthNormal = 0,
        mouthGrin = 1,
        mouthGasp = 2,
        Max = 3
    }
    public delegate void MonkeyHeadStateChange(MonkeyHead.MonkeyHeadState newState);
    /// <summary>
    /// Raised after m_HeadState is updated and carries only the new state.
    /// </summary>
    public MonkeyHead.MonkeyHeadStateChange OnMonkeyHeadStateChanged;

    /// <summary>
    /// Stops position updates in Update; rotation is still handled by UpdateAngle.
    /// </summary>
    public bool m_Freeze = false;
    public bool m_FixHeadAngle = false;
    public bool m_RevertToVertical = false;
    public float m_RevertToVerticalAngle = 0.0f;
    public MonkeyHead.MonkeyType m_Type = MonkeyHead.MonkeyType.Default;
    public float m_HideHeight;
    public Oscillator m_LaughOscillator = new Oscillator();
    public bool m_IsHiding;
    /// <summary>
    /// Compared with the squared 2D distance to the player; e.g. 16 pops the head up when the
    /// player is within 4 units.
    /// </summary>
    public float m_PopUpDistanceSquared;
    public float m_PopupTime;
    public float m_MonkeyGrinMouthOffset = -0.1f;
    /// <summary>
    /// Static, so a single value holds for all heads.
    /// </summary>
    public static bool sm_IsSomethingFunny = false;
    public bool m_AllowLaugh = true;
    public bool m_InstantGasp = false;
    public bool m_AltMouthSprite = false;
    public bool m_IsSwingingMonkey = false;
    public bool m_AllowEvilEyes = true;

    private UnityEngine.Renderer m_Renderer;
    private AudioSourceInfo m_LaughSource;
    private UnityEngine.Transform m_Transform;
    private UnityEngine.Transform m_MouthSpriteTransform;
    private tk2dSprite m_MouthSprite;
    private UnityEngine.Rigidbody2D m_Goggles;
    private UnityEngine.Transform m_GogglesTransform;
    private UnityEngine.Vector3 m_GogglesPosition;
    private UnityEngine.Vector3 m_InitialPos;
    private UnityEngine.Vector3 m_InitialAngle;
    private UnityEngine.Vector3 m_MouthDefaultPos;
    private int m_EyesClosedSprite = 0;
    private int m_EyesEvilSprite = 0;
    private int m_EyesNormalSprite = 0;
    /// <summary>
    /// Set to 0 when a laugh starts and to -1 once a gasp cuts that laugh off.
    /// </summary>
    private int m_LaughIndex;
    private int[] m_MouthSpriteFrames = new int[(int)(MouthState.Max)];
    private float m_GrinTimer = 0.0f;
    private float m_LaughTimer = 0.0f;
    private float m_PopupTimer = 0.0f;
    /// <summary>
    /// m_DefaultHiding keeps the inspector value of m_IsHiding so each OnEnable restarts hiding.
    /// </summary>
    private bool m_Initialized = false, m_DefaultHiding;
    private MonkeyHead.MouthState m_MouthState;
    private MonkeyHead.MonkeyHeadState m_HeadState;

    private void Awake() {
        m_Transform = transform;
        m_InitialPos = m_Transform.localPosition;
        m_InitialAngle = m_Transform.localEulerAngles;
        m_MouthSpriteTransform = m_Transform.FindChild("Mouth");
        m_MouthDefaultPos = m_MouthSpriteTransform.localPosition;
        m_MouthSprite = m_MouthSpriteTransform.GetComponent<tk2dSprite>();
        m_GogglesTransform = m_Transform.FindChild("MonkeyGoggles");
        m_DefaultHiding = m_IsHiding;
        m_Renderer = renderer;
        if (m_GogglesTransform) {
            m_GogglesPosition = m_GogglesTransform.localPosition;
            m_Goggles = m_GogglesTransform.GetComponent<UnityEngine.Rigidbody2D>();
        }
        // The collection must hold mouthNormal, mouthGrin and mouthGasp; the alt flag then
        // replaces only the grin frame with mouthGrinAlt.
        for (int spriteCounter = 0; spriteCounter < (int)(MonkeyHead.MouthState.Max); ++spriteCounter)
            m_MouthSpriteFrames[spriteCounter] = m_MouthSprite.Collection.GetSpriteIdByName(((MonkeyHead.MouthState)spriteCounter).ToString());
        
        if (m_AltMouthSprite)
            m_MouthSpriteFrames[(int)MouthState.mouthGrin] = m_MouthSprite.Collection.GetSpriteIdByName("mouthGrinAlt");

        m_Initialized = true;
    }

    private void OnEnable() {
        // SetHeadState ignores a repeat, so a head re-enabled in the state it already had raises
        // no event.
        if (m_InstantGasp)
            SetHeadState(MonkeyHead.MonkeyHeadState.Gasping);
        else SetHeadState(MonkeyHead.MonkeyHeadState.Normal);

        m_IsHiding = m_DefaultHiding;
        m_PopupTimer = 0.0f;
        // The angle is only restored once Awake has cached it.
        if (m_Initialized) {
            m_Transform.localEulerAngles = m_InitialAngle;
        }
    }

    /// <summary>
    /// Tutorial heads use a direction look; every other type looks at the player.
    /// </summary>
    private Pupil.Looktype GetDefaultLookType() {
        if (m_Type == MonkeyHead.MonkeyType.Tutorial) {
            return Pupil.Looktype.Direction;
        }
        return Pupil.Looktype.Player;
    }

    /// <summary>
    /// Unparents the goggles, makes them dynamic and spins them with a torque between -5 and -10
    /// before applying detachForce. Heads without a goggles rigidbody do nothing.
    /// </summary>
    public void DetachGoggles(UnityEngine.Vector2 detachForce) {
        if (m_Goggles) {
            m_GogglesTransform.parent = null;
            m_Goggles.isKinematic = false;
            m_Goggles.AddTorque(-5.0f - 5.0f * UnityEngine.Random.Range(0.0f, 1.0f));
            m_Goggles.AddForce(detachForce);
        }
    }

    /// <summary>
    /// Re-parents the goggles, snaps them back to the position cached in Awake and makes them
    /// kinematic again, so physics no longer moves them.
    /// </summary>
    public void AttachGoggles() {
        if (m_Goggles) {
            m_GogglesTransform.parent = transform;
            m_Goggles.transform.localPosition = m_GogglesPosition;
            m_Goggles.isKinematic = true;
        }
    }

    /// <summary>
    /// UpdateState runs first, so the laugh oscillator offset used below is the one for this frame.
    /// </summary>
    private void Update() {
        UpdateState();

        if (!m_Freeze) {
            UnityEngine.Vector3 newPos = m_InitialPos;
            newPos.y += m_LaughOscillator.Offset;

            // apply hack for revert to vertical angle swinging monkeys
            if (m_RevertToVertical && !m_FixHeadAngle && m_IsSwingingMonkey) {
                const float yOffsetAddFactor = -0.28f;
                newPos.y += yOffsetAddFactor;
            }

            // Hiding only applies to heads that start hidden. While hidden the head sits
            // m_HideHeight lower until the player comes within range.
            if (m_DefaultHiding) {
                if (m_IsHiding) {
                    m_PopupTimer = 0.0f;
                    newPos.y -= m_HideHeight;

                    // Pop up?
                    float sqrDist = UnityEngine.Vector2.SqrMagnitude((UnityEngine.Vector2)(GameController.CurrentPlayerPosition - m_Transform.position));
                    if (sqrDist < m_PopUpDistanceSquared) {
                        m_IsHiding = false;
                    }
                }
                else {
                    // The pop-up timer runs up to m_PopupTime, and the drop is scaled by one minus
                    // the eased progress; once the timer reaches m_PopupTime this branch is
                    // skipped and no drop is applied.
                    if (m_PopupTimer < m_PopupTime) {
                        m_PopupTimer = UnityEngine.Mathf.Clamp(m_PopupTimer + UnityEngine.Time.deltaTime, 0.0f, m_PopupTime);
                        newPos.y -= m_HideHeight * (1.0f - MathHelpers.EaseValueOut(UnityEngine.Mathf.Clamp01(m_PopupTimer / m_PopupTime), 1.0f));
                    }
                }
            }
            m_Transform.localPosition = newPos;
        }
        UpdateAngle();
    }

    /// <summary>
    /// A fixed angle sets the world rotation to zero, so the head stays level whatever its parent
    /// does. Otherwise, with revert on, the local z angle moves 10% of the way toward
    /// m_RevertToVerticalAngle each frame; e.g. 30 eased toward 0 gives 27, then 24.3.
    /// </summary>
    private void UpdateAngle() {
        if (m_FixHeadAngle) {
            m_Transform.rotation = UnityEngine.Quaternion.Euler(0, 0, 0);
        } else if (m_RevertToVertical) {
            float zAngle = m_Transform.localEulerAngles.z;
            const float lerpFactor = 0.1f;
            float newZAngle = m_RevertToVerticalAngle * lerpFactor + zAngle * (1.0f - lerpFactor);
            m_Transform.localEulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, newZAngle);
        }
    }

    /// <summary>
    /// Only Normal, Grinning and Laughing are timed; Evil and Gasping stay until SetHeadState is
    /// called again.
    /// </summary>
    private void UpdateState() {
        switch (m_HeadState) {
            case MonkeyHead.MonkeyHeadState.Normal:
                // Grin Timer.
                m_GrinTimer -= UnityEngine.Time.deltaTime;
                m_LaughTimer -= UnityEngine.Time.deltaTime;

                // If anything funny is happening make sure the monkey laughs.
                if (sm_IsSomethingFunny) {
                    // Caps the wait so that a funny moment leads to a laugh within a second.
                    m_LaughTimer = UnityEngine.Mathf.Min(m_LaughTimer, 1.0f);
                }

                // Start grinning?
                if (m_GrinTimer < 0.0f && !sm_IsSomethingFunny) {
                    m_GrinTimer = 1.0f + 2.0f * UnityEngine.Random.Range(0.0f, 1.0f);
                    SetHeadState(MonkeyHead.MonkeyHeadState.Grinning);
                } else if (m_LaughTimer < 0.0f && m_AllowLaugh) {
                    // During the intro a head only laughs while its renderer is visible; otherwise
                    // the timer stays negative and the check runs again next frame.
                    if (GameController.CurrentGameState != GameController.GameState.Intro || m_Renderer.isVisible)
                        SetHeadState(MonkeyHead.MonkeyHeadState.Laughing);
                }
            break;

            case MonkeyHead.MonkeyHeadState.Grinning:
                m_GrinTimer -= UnityEngine.Time.deltaTime;
                if (m_GrinTimer < 0.0f) {
                    // Sets how long the next Normal phase waits before grinning again: 3 to 7 s.
                    m_GrinTimer = 3.0f + 4.0f * UnityEngine.Random.Range(0.0f, 1.0f);
                    SetHeadState(MonkeyHead.MonkeyHeadState.Normal);
                }
            break;

            case MonkeyHead.MonkeyHeadState.Laughing:
                m_LaughOscillator.Update(UnityEngine.Time.deltaTime);
                // The laugh ends when the oscillator deactivates itself.
                if (!m_LaughOscillator.Active) {
                    SetHeadState(MonkeyHead.MonkeyHeadState.Normal);
                }
            break;
        }
    }

    private void SetMouthState(MonkeyHead.MouthState newState) {
        if (m_MouthState != newState) {
            m_MouthSprite.SwapSprite(m_MouthSpriteFrames[(int)newState]);
            // Grin and gasp mouths are shifted vertically by m_MonkeyGrinMouthOffset, -0.1 by
            // default; the normal mouth goes back to its cached position.
            if (newState == MonkeyHead.MouthState.mouthGrin || newState == MonkeyHead.MouthState.mouthGasp) {
                m_MouthSpriteTransform.localPosition = m_MouthDefaultPos + new UnityEngine.Vector3(0, m_MonkeyGrinMouthOffset, 0);
            }
            else {
                m_MouthSpriteTransform.localPosition = m_MouthDefaultPos;
            }

            m_MouthState = newState;
        }
    }

    /// <summary>
    /// Clears the stored laugh source only when it is the one that finished, so a later gasp does
    /// not stop a source that has already ended.
    /// </summary>
    public void OnSoundFinished(AudioSourceInfo sourceInfo) {
        if (sourceInfo == m_LaughSource) {
            m_LaughSource = null;
        }
    }

    public void SetHeadState(MonkeyHead.MonkeyHeadState newState) {
        if (m_HeadState != newState) {
            // apply new state
            switch (newState) 
            {
            case MonkeyHead.MonkeyHeadState.Evil:
                SetMouthState(MonkeyHead.MouthState.mouthGrin);
                break;
            case MonkeyHead.MonkeyHeadState.Grinning:
                SetMouthState(MonkeyHead.MouthState.mouthGrin);
                break;
            case MonkeyHead.MonkeyHeadState.Normal:
                SetMouthState(MonkeyHead.MouthState.mouthNormal);
                break;
            case MonkeyHead.MonkeyHeadState.Gasping:
                SetMouthState(MonkeyHead.MouthState.mouthGasp);
                m_IsHiding = false;
                // Stop any previous laugh.
                if (m_HeadState == MonkeyHead.MonkeyHeadState.Laughing && m_LaughIndex >= 0) {
                    if (m_LaughSource != null) {
                        m_LaughSource.m_ParentBehaviour = null;
                        m_LaughSource.m_AudioSource.Stop();
                        m_LaughSource = null;
                    }
                    m_LaughIndex = -1;
                }
                break;
            case MonkeyHead.MonkeyHeadState.Laughing:
                SetMouthState(MonkeyHead.MouthState.mouthGrin);
                m_LaughOscillator.m_Active = true;
                m_LaughIndex = 0;

                // Select a pan range based on the current game state to ensure that monkeys aren't laughing at invisible players
                if (GameController.SharedController != null) {
                    float soundPan = GameController.SharedController.CalculateUnClampedSoundPan(m_Transform.position.x);

                    if (GameController.CurrentGameState == GameController.GameState.Intro) {
                        if (soundPan >= -1.2f && soundPan <= 2.0f && !GameController.SharedController.m_FadeToWhite.renderer.enabled)
                            m_LaughSource = SFXManager.SharedManager.m_MonkeyLaugh.Play(SFXManager.SharedManager.SFXVolume * 1.5f, soundPan, this);
                    }
                    else if (soundPan >= -1.0f && soundPan <= 1.5f) {
                        m_LaughSource = SFXManager.SharedManager.m_MonkeyLaugh.Play(SFXManager.SharedManager.SFXVolume, soundPan, this);
                    }
                }

                // This sets the wait before the next laugh in the following Normal phase: 0.5 to 1
                // s while something is funny, otherwise 4 to 11 s.
                if (sm_IsSomethingFunny) {
                    m_LaughTimer = 0.5f + 0.5f * UnityEngine.Random.Range(0.0f, 1.0f);
                }
                else {
                    m_LaughTimer = 4.0f + 7.0f * UnityEngine.Random.Range(0.0f, 1.0f);
                }
                break;
            }

            // The state is stored before the event is raised.
            m_HeadState = newState;

            if(OnMonkeyHeadStateChanged != null) 
            {
                OnMonkeyHeadStateChanged(newState);
            }
        }
    }
}
