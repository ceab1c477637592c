/// <summary>
/// Animates a monkey's eyes: it swaps the eye sprite, sets the look of the pupils, blinks at random
/// intervals and eases the eyebrows toward target angles and heights. Start finds the pupils and
/// eyebrows by child name, looks up one sprite id per EyeState by its enum name, and subscribes to
/// the parent MonkeyHead's state event. OnHeadStateChanged turns each head state into an eye
/// sprite, a look type for the left pupil, eyebrow targets and whether blinking is allowed. Update
/// then runs the blinking and eyebrow easing every frame.
/// </summary>
[UnityEngine.RequireComponent(typeof(tk2dSprite))]
public class MonkeyEyes : UnityEngine.MonoBehaviour {
    public enum EyeState
    {
        eyesOpen = 0,
        eyesClosed = 1,
        eyesEvil = 2,
        Max = 3
    }

    public bool m_BlinkingAllowed = true;
    public float m_BlinkTimeMin = 0.1f;
    public float m_BlinkTimeMax = 0.2f;
    public float m_BlinkIntervalMin = 2.0f;
    public float m_BlinkIntervalMax = 4.0f;
    public EyeState m_EyeState;

    private Pupil[] m_Pupils = new Pupil[2];
    private Pupil.Looktype m_DefaultLookType;
    private MonkeyHead m_ParentMonkey;
    /// <summary>
    /// Sprite ids indexed by EyeState; Max only sizes the array.
    /// </summary>
    private int[] m_SpriteFrames = new int[(int)EyeState.Max];
    /// <summary>
    /// The last state set with the eyes open.
    /// </summary>
    private MonkeyEyes.EyeState m_DefaultEyeState;
    private tk2dSprite m_Sprite;

    private UnityEngine.Transform m_EyebrowLeftSprite;
    private UnityEngine.Transform m_EyebrowRightSprite;
    private UnityEngine.Vector3 m_EyebrowLeftDefaultPos;
    private UnityEngine.Vector3 m_EyebrowRightDefaultPos;
    /// <summary>
    /// m_BlinkTimer counts down the open gap and m_BlinkDuration the time left with the eyes
    /// closed; the angle and offset ease toward the Desired values.
    /// </summary>
    private float m_BlinkTimer = 0.0f, m_BlinkDuration = 0.0f, m_EyebrowAngle = 0.0f, m_EyebrowYOffset = 0.0f, m_DesiredEyebrowAngle, m_DesiredEyebrowOffset;

    private void Start() {
        m_Sprite = GetComponent<tk2dSprite>();
        m_Pupils[0] = transform.Find("Pupil Left").GetComponent<Pupil>();
        m_Pupils[1] = transform.Find("Pupil Right").GetComponent<Pupil>();
        m_EyebrowLeftSprite = transform.FindChild("Eyebrow Left");
        m_EyebrowRightSprite = transform.FindChild("Eyebrow Right");
        m_EyebrowLeftDefaultPos = m_EyebrowLeftSprite.localPosition;
        m_EyebrowRightDefaultPos = m_EyebrowRightSprite.localPosition;
        m_DefaultLookType = Pupil.Looktype.Player;
        // The parent must carry a MonkeyHead, whose state changes drive OnHeadStateChanged.
        m_ParentMonkey = transform.parent.GetComponent<MonkeyHead>();
        m_ParentMonkey.OnMonkeyHeadStateChanged += OnHeadStateChanged;
        // The sprite collection must hold sprites named eyesOpen, eyesClosed and eyesEvil.
        for (int spriteCounter = 0; spriteCounter < (int)(MonkeyEyes.EyeState.Max); ++spriteCounter)
            m_SpriteFrames[spriteCounter] = m_Sprite.Collection.GetSpriteIdByName(((MonkeyEyes.EyeState)spriteCounter).ToString());
    }

    private void OnHeadStateChanged(MonkeyHead.MonkeyHeadState newState) {
        switch (newState) {
        // Evil and Laughing turn blinking off; Normal, Grinning and Gasping turn it back on.
        case MonkeyHead.MonkeyHeadState.Evil:
            m_Pupils[0].m_LookType = Pupil.Looktype.EvilLeft;
            m_Pupils[1].m_AllowParentControl = true;
            SetEyeState(MonkeyEyes.EyeState.eyesEvil);
            m_DesiredEyebrowAngle = 0.0f;
            m_DesiredEyebrowOffset = 0.0f;
            m_BlinkingAllowed = false;
            break;
        case MonkeyHead.MonkeyHeadState.Grinning:
            m_Pupils[0].m_LookType = m_DefaultLookType;
            m_Pupils[1].m_AllowParentControl = true;
            SetEyeState(MonkeyEyes.EyeState.eyesEvil);
            m_DesiredEyebrowAngle = 10.0f;
            m_DesiredEyebrowOffset = 0.0f;
            m_BlinkingAllowed = true;
            break;
        case MonkeyHead.MonkeyHeadState.Normal:
            m_Pupils[0].m_LookType = m_DefaultLookType;
            m_Pupils[1].m_AllowParentControl = true;
            SetEyeState(MonkeyEyes.EyeState.eyesOpen);
            m_DesiredEyebrowAngle = 0.0f;
            m_DesiredEyebrowOffset = 0.0f;
            m_BlinkingAllowed = true;
            break;
        case MonkeyHead.MonkeyHeadState.Laughing:
            m_Pupils[0].m_LookType = Pupil.Looktype.Center;
            m_Pupils[1].m_AllowParentControl = true;
            SetEyeState(MonkeyEyes.EyeState.eyesEvil);
            m_DesiredEyebrowAngle = 10.0f;
            m_DesiredEyebrowOffset = 0.0f;
            m_BlinkingAllowed = false;
            break;
        case MonkeyHead.MonkeyHeadState.Gasping:
            m_Pupils[0].m_LookType = Pupil.Looktype.Center;
            m_Pupils[1].m_AllowParentControl = true;
            SetEyeState(MonkeyEyes.EyeState.eyesOpen);
            // Gasping tilts the brows to -20 degrees and raises them by 0.4 units.
            m_DesiredEyebrowAngle = -20.0f;
            m_DesiredEyebrowOffset = 0.4f;
            m_BlinkingAllowed = true;
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Does nothing when the state is unchanged, unless forceUpdate is set. Closing the eyes hides
    /// both pupils; any open state shows them and becomes the state a blink returns to.
    /// </summary>
    private void SetEyeState(MonkeyEyes.EyeState newState, bool forceUpdate = false) {
        if (m_EyeState != newState || forceUpdate) {
            bool eyesClosed = (newState == MonkeyEyes.EyeState.eyesClosed);
            m_Sprite.SwapSprite(m_SpriteFrames[(int)newState]);
            m_Pupils[0].gameObject.SetActive(!eyesClosed);
            m_Pupils[1].gameObject.SetActive(!eyesClosed);
            m_EyeState = newState;
            if (!eyesClosed) {
                m_DefaultEyeState = newState;
            }
        }
    }

    private void Update() {
        // Blinking 
        UpdateBlinking();

        // Eyebrows
        UpdateEyebrows();
    }

    /// <summary>
    /// Two phases: while m_BlinkDuration is positive the eyes are closed and it counts down,
    /// otherwise m_BlinkTimer counts down to the next blink.
    /// </summary>
    private void UpdateBlinking() {
        if (m_BlinkDuration > 0.0f) {
            m_BlinkDuration -= UnityEngine.Time.deltaTime;
            // A blink ends by restoring m_DefaultEyeState, the last state set with the eyes open.
            if (m_BlinkDuration <= 0.0f) {
                SetEyeState(m_DefaultEyeState);
            }
        }
        else {
            m_BlinkTimer -= UnityEngine.Time.deltaTime;
            if (m_BlinkTimer <= 0.0f) {
                m_BlinkDuration = 0.0f;
                if (m_BlinkingAllowed) {
                    m_BlinkDuration = UnityEngine.Random.Range(m_BlinkTimeMin, m_BlinkTimeMax);
                    PickRandomLookDirection();
                    SetEyeState(MonkeyEyes.EyeState.eyesClosed);
                }
                // The timer only runs while the eyes are open; e.g. a 0.15 s blink with a 3 s
                // interval gives a 3.15 s timer that starts once the eyes reopen. When blinking is
                // not allowed the duration stays 0 and the check repeats after one interval.
                m_BlinkTimer = m_BlinkDuration + UnityEngine.Random.Range(m_BlinkIntervalMin, m_BlinkIntervalMax);
            }
        }
    }

    /// <summary>
    /// Each frame moves 10% of the remaining distance, so the speed depends on frame rate; e.g. an
    /// angle of 0 eased toward -20 gives -2, then -3.8, then -5.42. The left brow gets the negated
    /// angle so the two mirror each other.
    /// </summary>
    private void UpdateEyebrows() {
        const float EaseRatio = 0.1f;
        float newEyebrowAngle = m_EyebrowAngle * (1.0f - EaseRatio) + m_DesiredEyebrowAngle * EaseRatio;
        m_EyebrowLeftSprite.localEulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, -newEyebrowAngle);
        m_EyebrowRightSprite.localEulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, newEyebrowAngle);
        m_EyebrowAngle = newEyebrowAngle;

        m_EyebrowYOffset = m_EyebrowYOffset * (1.0f - EaseRatio) + m_DesiredEyebrowOffset * EaseRatio;
        UnityEngine.Vector3 leftEyeBrowPos = m_EyebrowLeftDefaultPos, rightEyeBrowPos = m_EyebrowRightDefaultPos;
        leftEyeBrowPos.y += m_EyebrowYOffset;
        rightEyeBrowPos.y += m_EyebrowYOffset;
        m_EyebrowLeftSprite.localPosition = leftEyeBrowPos;
        m_EyebrowRightSprite.localPosition = rightEyeBrowPos;
    }

    /// <summary>
    /// Picks a random direction in the unit square, normalizes it and scales it to 0.9; it is
    /// written only to the left pupil and changes with each blink.
    /// </summary>
    private void PickRandomLookDirection() {
        const float LookDistance = 0.9f;
        UnityEngine.Vector3 randomDirection = new UnityEngine.Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0.0f);
        UnityEngine.Vector3 lookPos = randomDirection.normalized * LookDistance;
        m_Pupils[0].m_ExplicitLookDirection = lookPos;
    }
}
