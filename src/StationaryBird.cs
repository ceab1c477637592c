/*
 * Drives a perched bird built on PhysicsObject. It watches the player, flies off when the player
 * comes within m_FleeDistance, and chatters with spinning eyes and raised wings after its first
 * collision. OnEnable resets it to Awake, restores its rotation and can pick a random colour.
 * Update animates the beak, wings and feet and checks the flee distance. FixedUpdate advances the
 * wing oscillator and applies m_FlapForce once per flap while Flying. Colour variants come from a
 * sprite-id table shared by all birds.
 */
using UnityEngine;

public class StationaryBird : PhysicsObject
{
    public enum BirdState
    {
        Sleeping,
        Awake,
        Flying,
        Chattering,
        /// <summary>
        /// Max is the starting state, so the first SetBirdState(Awake) counts as a change and runs
        /// its setup.
        /// </summary>
        Max
    }

    public Transform m_Eyes;
    public Transform m_BeakTop;
    public Transform m_BeakBottom;
    public Transform m_WingLeft;
    public Transform m_WingRight;
    public Transform m_FootLeft;
    public Transform m_FootRight;

    public Pupil m_PupilLeft;
    public Pupil m_PupilRight;

    public float m_FleeDistance;
    public Oscillator m_BeakChatterOscillator;
    public Oscillator m_WingFlapOscillator;
    public Oscillator m_FootOscillator;

    public float m_WingsRaisedAngleOffset;

    public Vector2 m_FlapForce;

    public bool m_RandomizeColor;

    /// <summary>
    /// When set, a re-enabled bird has its gravity turned off. Gravity is restored from
    /// m_GravityScale only on entering Chattering.
    /// </summary>
    public bool m_StationaryBeforeFlight;

    private tk2dSprite m_EyesSprite;
    private tk2dSprite m_BodySprite;
    private tk2dSprite m_WingLeftSprite;
    private tk2dSprite m_WingRightSprite;

    enum BirdComponent
    {
        Eyes,
        Wing,
        Body,
        Max
    }
    enum BirdColor
    {
        Blue,
        Brown,
        Max
    }

    /// <summary>
    /// Indexed as [colour, component] and shared by every bird.
    /// </summary>
    static int[,] s_BirdComponentSprites = new int[(int)BirdColor.Max,(int)BirdComponent.Max];
    static bool s_HasInitializedSprites;

    private BirdColor m_ActiveColor;

    private Vector3 m_InitialEulerAngles;
    private BirdState m_BirdState = BirdState.Max;

    private float m_InitialWingLeftRotation, m_InitialWingRightRotation;
    private float m_CurrentWingAngleOffset;

    private float m_PlayerOffset;

    private float m_BeakBottomInitialRot;
    private float m_FootInitialRot;

    private bool m_HasCollided;

    protected override void Awake()
    {
        base.Awake();

        m_BodySprite = GetComponent<tk2dSprite>();
        if(m_Eyes)
        {
            m_EyesSprite = m_Eyes.GetComponent<tk2dSprite>();
        }
        if(m_WingLeft)
        {
            m_WingLeftSprite = m_WingLeft.GetComponent<tk2dSprite>();
            m_InitialWingLeftRotation = m_WingLeft.transform.localEulerAngles.z;
        }
        if(m_WingRight)
        {
            m_WingRightSprite = m_WingRight.GetComponent<tk2dSprite>();
            m_InitialWingRightRotation = m_WingRight.transform.localEulerAngles.z;
        }
        m_InitialEulerAngles = m_Transform.localEulerAngles;

        if(m_FootLeft)
        {
            m_FootInitialRot = m_FootLeft.localEulerAngles.z;
        }
        if(m_BeakBottom)
        {
            m_BeakBottomInitialRot = m_BeakBottom.localEulerAngles.z;
        }

        // The table is filled once, from the first randomising bird's sprite collection. Later
        // birds reuse it.
        if(m_RandomizeColor && !s_HasInitializedSprites)
        {
            tk2dSprite sprite = GetComponent<tk2dSprite>();
            InitAlternativeSprites(sprite);
            s_HasInitializedSprites = true;
        }

        OnCollisionEvent += HandleCollisionEvent;
    }
    /// <summary>
    /// Nothing is swapped when the colour is unchanged. Because m_ActiveColor starts as Blue, a
    /// bird that rolls Blue keeps its authored sprites. Eye and wing sprites are required here.
    /// </summary>
    void SetColor(BirdColor newColor)
    {
        if(m_ActiveColor != newColor)
        {
            m_EyesSprite.SwapSprite(s_BirdComponentSprites[(int)newColor,(int)BirdComponent.Eyes]);
            m_BodySprite.SwapSprite(s_BirdComponentSprites[(int)newColor,(int)BirdComponent.Body]);
            m_WingLeftSprite.SwapSprite(s_BirdComponentSprites[(int)newColor,(int)BirdComponent.Wing]);
            m_WingRightSprite.SwapSprite(s_BirdComponentSprites[(int)newColor,(int)BirdComponent.Wing]);
            m_ActiveColor = newColor;
        }
    }
    public static void InitAlternativeSprites(tk2dSprite sprite)
    {
        for(int i=0;i<(int)BirdComponent.Max;++i)
        {
            for(int j = 0;j < (int)BirdColor.Max;++j)
            {
                // Example name: "birdBrownWing".
                string spriteName = "bird" + ((BirdColor)j).ToString() + ((BirdComponent)i).ToString();
                s_BirdComponentSprites[j,i] = sprite.GetSpriteIdByName(spriteName);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The right pupil is assumed to be present whenever the left one is. Its parent control is
        // re-enabled because Chattering turns it off.
        if(m_PupilLeft)
        {
            m_PupilLeft.m_LookType = Pupil.Looktype.Player;
            m_PupilRight.m_LookType = Pupil.Looktype.Player;
            m_PupilRight.m_AllowParentControl = true;
        }

        SetBirdState(BirdState.Awake);

        // m_Initialized comes from the base class; when it is false, rotation and gravity are left
        // untouched.
        if(m_Initialized)
        {
            m_Transform.localEulerAngles = m_InitialEulerAngles;
            if(m_StationaryBeforeFlight)
            {
                m_RigidBody.gravityScale = 0.0f;
            }
        }

        m_HasCollided = false;

        if(m_RandomizeColor)
        {
            // The integer Random.Range excludes its maximum, so the result is Blue or Brown.
            SetColor((BirdColor)Random.Range(0,(int)BirdColor.Max));
        }
    }

    protected override void Update()
    {
        base.Update();

        UpdateOscillators();
        UpdateState();
    }
    void UpdateOscillators()
    {
        if(m_BeakBottom)
        {
            m_BeakChatterOscillator.Update(Time.deltaTime);
            m_BeakTop.localRotation = Quaternion.Euler(0.0f,0.0f,m_BeakChatterOscillator.Offset);
            m_BeakBottom.localRotation = Quaternion.Euler(0.0f,0.0f,-m_BeakChatterOscillator.Offset + m_BeakBottomInitialRot);
        }

        if(m_WingLeft != null && m_WingRight != null)
        {
            // The offset is multiplied by the sprite's X scale, so a sprite with a negative X
            // scale rotates the other way. The wing oscillator itself advances in FixedUpdate.
            m_WingLeft.localRotation = Quaternion.Euler(0.0f,0.0f,m_InitialWingLeftRotation + m_WingLeftSprite.scale.x * (m_CurrentWingAngleOffset + m_WingFlapOscillator.Offset));
            m_WingRight.localRotation = Quaternion.Euler(0.0f,0.0f,m_InitialWingRightRotation + m_WingRightSprite.scale.x * (m_CurrentWingAngleOffset + m_WingFlapOscillator.Offset));

            float targetAngle = (m_BirdState == BirdState.Chattering ? m_WingsRaisedAngleOffset : 0.0f);
            float filterFac = 0.1f;
            // The wing offset moves 10% toward its target each frame. Example: from 0 toward 30,
            // it goes to 3 and then 5.7.
            m_CurrentWingAngleOffset = m_CurrentWingAngleOffset * (1.0f - filterFac) +  targetAngle * filterFac;
        }

        if(m_FootLeft && m_FootRight)
        {
            m_FootOscillator.Update(Time.deltaTime);
            m_FootLeft.localRotation = Quaternion.Euler(0,0,m_FootOscillator.Offset + m_FootInitialRot);
            m_FootRight.localRotation = Quaternion.Euler(0,0,-m_FootOscillator.Offset + m_FootInitialRot);
        }
    }
    void UpdateState()
    {
        BirdState state = m_BirdState;
        switch(state)
        {
            case BirdState.Awake:
                // Squared lengths are compared. Example: with m_FleeDistance 5, the bird flies
                // once the squared distance is below 25.
                if((GameController.CurrentPlayerPosition - m_Transform.position).sqrMagnitude < m_FleeDistance * m_FleeDistance)
                {
                    SetBirdState(BirdState.Flying);
                }
                break;
        }
    }
    void SetBirdState(BirdState newState)
    {
        // Setting the current state again does nothing.
        if(newState != m_BirdState)
        {
            switch(newState)
            {
                case BirdState.Sleeping:
                    m_BeakChatterOscillator.Active = false;
                    m_FootOscillator.Active = false;
                    m_WingFlapOscillator.Active = false;
                    break;
                case BirdState.Awake:
                    m_BeakChatterOscillator.Active = false;
                    m_FootOscillator.Active = false;
                    m_WingFlapOscillator.Active = false;

                    if(m_PupilLeft)
                    {
                        m_PupilLeft.m_LookType = Pupil.Looktype.Player;
                        m_PupilRight.m_LookType = Pupil.Looktype.Player;
                    }
                    break;
                case BirdState.Chattering:
                    m_BeakChatterOscillator.Active = true;
                    m_FootOscillator.Active = true;
                    m_WingFlapOscillator.Active = true;
                    // Chattering lets the body rotate freely, while Flying locks its angle.
                    m_RigidBody.fixedAngle = false;

                    if(m_PupilLeft)
                    {
                        m_PupilLeft.m_LookType = Pupil.Looktype.SpinAntiClockwise;
                        m_PupilRight.m_LookType = Pupil.Looktype.SpinClockwise;
                        m_PupilRight.m_AllowParentControl = false;
                    }

                    m_RigidBody.gravityScale = m_GravityScale;

                    break;
                case BirdState.Flying:
                    if(SendDetachRequest != null)
                    {
                        SendDetachRequest();
                    }
                    m_RigidBody.fixedAngle = true;
                    m_BeakChatterOscillator.Active = false;
                    m_FootOscillator.Active = false;
                    m_WingFlapOscillator.Active = true;
                    break;
            }

            m_BirdState = newState;
        }
    }
    /// <summary>
    /// The wing oscillator stops after the first collision. A flap force is applied only when the
    /// direction changes from negative, which happens once per wing cycle.
    /// </summary>
    void FixedUpdate()
    {
        float oscillatorDir = m_WingFlapOscillator.m_Direction;

        if(!m_HasCollided)
        {
            m_WingFlapOscillator.Update(Time.fixedDeltaTime);
        }

        if(m_BirdState == BirdState.Flying && m_WingFlapOscillator.m_Direction != oscillatorDir)
        {
            if(oscillatorDir < 0)
            {
                m_RigidBody.AddForce(m_FlapForce);
            }
        }
    }

    /// <summary>
    /// A feather burst plays on the first hit, or on any hit by the player horse, if the
    /// GameController allows an effect at that x. The angle is in degrees, between up and the other
    /// body's direction of travel, which requires that body to have a Rigidbody2D.
    /// </summary>
    public override void HandleCollisionEvent(PhysicsObject thisObject, GameObject otherObject, Vector2 position)
    {
        if(!m_HasCollided || otherObject == GameController.SharedController.PlayerHorse.gameObject)
        {
            if(GameController.SharedController.ShouldTriggerParticleEffect(position.x))
            {
                float angle = Vector2.Angle(new Vector2(0.0f,1.0f),otherObject.rigidbody2D.velocity.normalized);
                ParticleManager.SharedManager.TriggerEffect(PhysicsObject.s_FeathersEffectIndex,m_Transform.position,Color.white,false,(int)angle);
            }
        }
        // Only the first collision switches the bird to Chattering.
        if (!m_HasCollided)
        {
            SetBirdState(BirdState.Chattering);
            m_HasCollided = true;
        }
    }
}
