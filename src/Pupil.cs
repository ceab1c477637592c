/*
 * Moves a pupil inside its eye by offsetting it from its starting local position. Each visible
 * frame, an eye with no parent, or with parent control turned off, builds a target offset from
 * m_EyeRadius and its look type. It blends that target toward last frame's offset with a filter
 * factor, then raises OnParentEyeUpdate. Pupils that name this one as m_ParentEye subscribe in
 * Awake and reuse its desired offset and filter factor, so paired eyes move together.
 */
using UnityEngine;

public class Pupil : MonoBehaviour 
{

    public enum Looktype
    {
        Center = 0,
        Player,
        Direction,
        SpinAntiClockwise,
        SpinClockwise,
        EvilLeft,
        EvilRight,
        Left,
        Right,
        CrossEyeLeft,
        CrossEyeRight,
        Forward,
        CurrentTouch,
        Explicit
    }

    public delegate void EyeFunction();
    /// <summary>
    /// Raised at the end of every visible Update, whether or not this pupil computed its own look
    /// that frame.
    /// </summary>
    public EyeFunction OnParentEyeUpdate;

    public float m_EyeRadius = 4.0f;

    public Looktype m_LookType = Looktype.Direction;

    /// <summary>
    /// Subscribed to in Awake and unsubscribed in OnDestroy.
    /// </summary>
    public Pupil m_ParentEye;

    public float m_PupilScale = 1.0f;

    /// <summary>
    /// When false, this pupil runs its own look logic even if it has a parent, and ParentEyeUpdated
    /// ignores the parent.
    /// </summary>
    public bool m_AllowParentControl = true;

    public bool m_FlipXDirection;

    public bool m_FlipYDirection;

    /// <summary>
    /// Awake resets this to +X, so only values set after Awake take effect.
    /// </summary>
    public Vector3 m_ExplicitLookDirection;

    /// <summary>
    /// Gets the desired look distance last frame. This is different from the actual look distance since the look distance is filtered
    /// from the starting position
    /// </summary>
    /// <value>The desired look distance last frame.</value>
    public Vector3 DesiredLookDistanceLastFrame
    {
        get
        {
            return m_DesiredLookDistanceLastFrame;
        }
    }
    /// <summary>
    /// The blend weight used on the last computed frame; child eyes apply it to their own last
    /// offset.
    /// </summary>
    public float FilterFactorLastFrame
    {
        get
        {
            return m_FilterFactorLastFrame;
        }
    }
    Camera m_Camera;
    Looktype m_LookTypeLastFrame;
    Transform m_Transform;
    Transform m_ParentTransform;
    Vector3 m_InitialPos;
    Vector3 m_LookDistanceLastFrame;
    Vector3 m_DesiredLookDistanceLastFrame;
    Vector3 m_ParentPosLastFrame;
    Vector3 m_InitialScale;
    float m_EyeTimer;
    float m_StateTimer;
    float m_FilterFactorLastFrame;
    float m_PrevPupilScale;
    Renderer m_Renderer;

    void Awake()
    {
        m_Camera = Camera.main;
        m_Transform = transform;
        m_Renderer = renderer;
        m_ParentTransform = m_Transform.parent;
        m_InitialPos = m_Transform.localPosition;
        m_InitialScale = m_Transform.localScale;
        m_ExplicitLookDirection = new Vector3(1.0f,0.0f,0.0f);

        if(m_ParentEye)
        {
            m_ParentEye.OnParentEyeUpdate += ParentEyeUpdated;
        }
    }

    void OnDestroy()
    {
        if(m_ParentEye)
        {
            m_ParentEye.OnParentEyeUpdate -= ParentEyeUpdated;
        }
    }

	// Update is called once per frame
	void Update () 
    {
        // While unseen, nothing updates, including the notification, so child eyes freeze as well.
        if(!m_Renderer.isVisible)
        {
            return;
        }
        if(m_ParentEye == null || !m_AllowParentControl)
        {
            // m_PrevPupilScale starts at 0, so the first visible frame applies any nonzero scale;
            // after that the scale is rewritten only when it changes.
            if(m_PupilScale != m_PrevPupilScale)
            {
                m_Transform.localScale = m_InitialScale * m_PupilScale;
            }

            m_PrevPupilScale = m_PupilScale;
            m_EyeTimer += Time.deltaTime;
            m_StateTimer += Time.deltaTime;

            Vector3 playerPos = Vector3.zero;

            // A new look type restarts m_StateTimer, which drives the spin fade-in.
            if(m_LookTypeLastFrame != m_LookType)
            {
                m_StateTimer = 0.0f;
            }

            // A factor of 0.1 moves the pupil 10% of the way toward the target each frame.
            // Example: from 0 toward 4, it moves to 0.4 and then 0.76.
            float filterFactor = 0.1f;

            Vector3 lookDirection = new Vector3(m_EyeRadius,0.0f,0.0f);

            switch(m_LookType)
            {
                case Looktype.SpinClockwise:
                    lookDirection = new Vector3(Mathf.Cos(m_EyeTimer * 20.0f),Mathf.Sin(m_EyeTimer * 20.0f),0) * m_EyeRadius;
                    // The spin circles at 20 rad/s. Its filter ramps from 0 to 1 over the first
                    // half second in this state.
                    filterFactor = Mathf.Clamp01(m_StateTimer * 2.0f);
                    break;
                case Looktype.SpinAntiClockwise:
                    lookDirection = new Vector3(Mathf.Cos(m_EyeTimer * 20.0f),-Mathf.Sin(m_EyeTimer * 20.0f),0) * m_EyeRadius;
                    filterFactor = Mathf.Clamp01(m_StateTimer * 2.0f);
                    break;
                case Looktype.Explicit:
                    lookDirection = m_ExplicitLookDirection * m_EyeRadius;
                    break;
                case Looktype.Player:
                    // The eye centre is matched to the player's depth, and the direction is
                    // converted into the pupil's local space before it is normalised.
                    playerPos = m_ParentTransform.TransformPoint(m_InitialPos);          
                    playerPos.z = GameController.CurrentPlayerPosition.z;
                    lookDirection = Vector3.Normalize(m_Transform.InverseTransformDirection((GameController.CurrentPlayerPosition - playerPos))) * m_EyeRadius;
                    break;
                case Looktype.EvilLeft:
                    lookDirection.x *= -1.2f;
                    // Evil looks swap sides every 0.7 s of eye timer, 1.2 radii out.
                    if(m_EyeTimer > 0.7f)
                    {
                        m_EyeTimer = 0.0f;
                        m_LookType = Looktype.EvilRight;
                    }
                    break;
                case Looktype.EvilRight:
                    lookDirection.x *=  1.2f;
                    if(m_EyeTimer > 0.7f)
                    {
                        m_EyeTimer = 0.0f;
                        m_LookType = Looktype.EvilLeft;
                    }
                    break;
                case Looktype.Left:
                    lookDirection.x *=  -1.2f;
                    break;
                case Looktype.Right:
                    lookDirection *= 1.2f;
                    break;
                case Looktype.CrossEyeLeft:
                    lookDirection.x *= -0.8f;
                    break;
                case Looktype.CrossEyeRight:
                    lookDirection *= 0.8f;
                    break;
                case Looktype.Center:
                    lookDirection = new Vector3(0,0,0);
                    break;
                case Looktype.CurrentTouch:
                    Vector3 mousePos = Input.mousePosition;
                    playerPos = m_ParentTransform.TransformPoint(m_InitialPos);
                    if(m_Camera)
                    {
                        Vector3 posOnScreen = m_Camera.WorldToScreenPoint(playerPos);
                        posOnScreen.z = 0;
                        // The direction from the eye to the mouse is measured in screen pixels.
                        // Without a camera, the default rightward look stays.
                        lookDirection = Vector3.Normalize(mousePos - posOnScreen) * m_EyeRadius;
                    }
                    break;
                case Looktype.Direction:
                    Vector3 parentCurrPos = m_ParentTransform.position;
                    // The pupil looks along the parent's motion since the last frame. A parent
                    // that has not moved normalises to zero, which centres the pupil.
                    lookDirection = Vector3.Normalize(parentCurrPos - m_ParentPosLastFrame) * m_EyeRadius;
                    m_ParentPosLastFrame = parentCurrPos;
                    break;
                default:
                    break;
            }


            if(m_FlipXDirection)
            {
               lookDirection.x *= -1.0f;
            }

            if(m_FlipYDirection)
            {
                lookDirection.y *= -1.0f;
            }


            // The unfiltered target is stored so child eyes can blend it against their own last
            // offset.
            m_DesiredLookDistanceLastFrame = lookDirection;

            if(m_LookType != Looktype.CrossEyeLeft && m_LookType != Looktype.CrossEyeRight)
            {
                // Scaling by timeScale freezes the pupil when time is stopped. The cross-eye looks
                // are exempt.
                filterFactor *= Time.timeScale;
            }
            lookDirection = lookDirection * filterFactor + m_LookDistanceLastFrame * (1.0f-filterFactor);

            m_Transform.localPosition = m_InitialPos + lookDirection;

            m_LookDistanceLastFrame = lookDirection;

            m_FilterFactorLastFrame = filterFactor;

            m_LookTypeLastFrame = m_LookType;
        }

        if(OnParentEyeUpdate != null)
        {
            OnParentEyeUpdate();
        }
    }

    /// <summary>
    /// Only the parent's offset and filter are used here; this pupil's own flip flags and look type
    /// are not applied.
    /// </summary>
    void ParentEyeUpdated()
    {
        if(m_AllowParentControl)
        {
            float filterFactor = m_ParentEye.FilterFactorLastFrame;
            Vector3 lookDirection = m_ParentEye.m_DesiredLookDistanceLastFrame;
            lookDirection = lookDirection * filterFactor + m_LookDistanceLastFrame * (1.0f-filterFactor);
            m_Transform.localPosition = m_InitialPos + lookDirection;
            m_LookDistanceLastFrame = lookDirection;
        }
    }
}
