/*
 * Runs a squash-and-release bounce for a fish that launches whatever lands on it. A trigger
 * contact, TriggerBounce or the cycling flag moves the state from Normal to Squashing. Colliders
 * that enter before Releasing are collected and launched once, at the start of Pausing: a live
 * player horse gets ForceJump, and other bodies get an upward force scaled by their mass. Each
 * frame a size factor from 0 to 1 widens and flattens the body, while the eyes, mouth and flippers
 * get the inverse factors. Pupils follow the player only in Normal.
 */
using UnityEngine;
using System.Collections.Generic;

public class BouncyFish : MonoBehaviour 
{
    /// <summary>
    /// Squashing raises the size factor from 0 to 1 over m_SquashTime. Pausing holds it at 1 and
    /// launches the collected bodies. Releasing eases it back to 0 with BounceTime, and Normal
    /// leaves it at 0.
    /// </summary>
    public enum SquashState
    {
        Normal,
        Squashing,
        Pausing,
        Releasing
    }

    /// <summary>
    /// While set, Normal immediately restarts Squashing, so the bounce loops; ForceCycleState
    /// toggles it.
    /// </summary>
    public bool m_ForceCycleStates;

    public Transform m_EyeLeft;
    public Transform m_EyeRight;
    public Transform m_Mouth;
    public Transform m_FlipperLeft;
    public Transform m_FlipperRight;

    public Pupil m_PupilLeft;
    public Pupil m_PupilRight;

    public Collider2D m_MineObject;


    public float m_SquashTime = 0.15f;
    public float m_ReleaseTime = 0.3f;

    /// <summary>
    /// Applied at size factor 1: with the defaults the body becomes 1.1 times as wide and 0.5 times
    /// as tall. Squash must stay below 1, or the inverse Y factor divides by zero.
    /// </summary>
    public float m_MaxYSquashFraction = 0.5f;
    public float m_MaxXStretchFraction = 0.1f;

    public float m_JumpForce;

    public float m_ObjectForceScalar = 1.0f;

    public Oscillator m_FinOscillator;

	private List<Collider2D> m_CollidedObjects;
    private SquashState m_SquashState;

    private Vector3 m_InitialScale;
    private Vector3 m_EyeScale;
    private Vector3 m_MouthScale;
    private Vector3 m_FlipperScale;
    /// <summary>
    /// Saved in Awake and restored in OnEnable, so a re-enabled fish puts its mine back in its
    /// starting spot.
    /// </summary>
    private Vector3 m_MineObjectOffset;
    private Transform m_Transform;
    private Transform m_MineTransform;

    private float m_Timer;
    private float m_InitialRadius;

    void Awake()
    {
        m_Transform = transform;
        m_InitialScale = m_Transform.localScale;
        m_EyeScale = m_EyeLeft.localScale;
        m_MouthScale = m_Mouth.localScale;
        m_FlipperScale = m_FlipperLeft.localScale;

        m_PupilLeft = m_EyeLeft.GetComponentInChildren<Pupil>();
        m_PupilRight = m_EyeRight.GetComponentInChildren<Pupil>();

        // The cast requires this object's collider to be a CircleCollider2D.
        m_InitialRadius = (collider2D as CircleCollider2D).radius;
        m_CollidedObjects = new List<Collider2D>(5);

        if(m_MineObject)
        {
            m_MineTransform = m_MineObject.transform;
            m_MineObjectOffset = m_MineTransform.localPosition;
        }
    }

    void OnEnable()
    {
        if(m_MineObject)
        {
            m_MineTransform.localPosition = m_MineObjectOffset;
        }
    }

	// Update is called once per frame
	void Update () 
    {
        float sizeFactor = 0;
        switch(m_SquashState)
        {
            case SquashState.Normal:
                if(m_ForceCycleStates)
                {
                    m_SquashState = SquashState.Squashing;
                }
                break;
            case SquashState.Squashing:
                // Pan values outside [-1, 1] are off screen, so no sound plays; the sound starts on
                // the squash's first frame only.
                float panValue = GameController.SharedController.CalculateUnClampedSoundPan(m_Transform.position.x);
                // m_Timer is exactly 0 only on the first Squashing frame, because it is advanced
                // after this switch and reset on every state change.
                if(m_Timer == 0.0f && panValue >= -1.0f && panValue <= 1.0f)
                {
                    SFXManager.SharedManager.m_BounceSound.Play(SFXManager.SharedManager.SFXVolume,panValue,null);
                }
                // Example: with m_SquashTime 0.15 and m_Timer 0.075, the size factor is 0.5.
                sizeFactor = Mathf.Min(m_Timer / m_SquashTime,1.0f);
                if(sizeFactor >= 1.0f)
                {
                    m_SquashState = SquashState.Pausing;
                    m_Timer = 0.0f;
                }
                break;
            case SquashState.Pausing:
                sizeFactor = 1.0f;
                // Squashing reset the timer and then advanced it by that frame's deltaTime, so
                // this is normally true on the first Pausing frame. The pause therefore lasts one
                // frame at full squash.
                if(m_Timer > 0.0f)
                {
                    m_Timer = 0.0f;
                    m_SquashState = SquashState.Releasing;

                    for(int i=0;i<m_CollidedObjects.Count;++i)
                    {
                        Rigidbody2D rBody = m_CollidedObjects[i].rigidbody2D;

                        // The mine's incoming velocity is cleared so its launch does not add to
                        // its fall.
                        if(m_CollidedObjects[i] == m_MineObject)
                        {
                            rBody.velocity = Vector2.zero;
                        }
                        // Contacts on the body or leg layers count as the horse.
                        bool hitHorse =
                            m_CollidedObjects[i].gameObject.layer == PhysicsObject.s_BodyLayer ||
                            m_CollidedObjects[i].gameObject.layer == PhysicsObject.s_LegLayer;
                        
                        if(GameController.SharedController)
                        {
                            if(hitHorse)
                            {
                                // A live horse jumps with m_JumpForce. A dead horse is pushed like
                                // any object until it has hit water, and after that it is not
                                // moved.
                                if(GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
                                {
                                    GameController.SharedController.PlayerHorse.ForceJump(new Vector2(0.0f,m_JumpForce));
                                }
                                else if(!GameController.SharedController.PlayerHorse.HasHitWater)
                                {
                                    rBody.AddForce(new Vector2(0.0f,10.0f * m_ObjectForceScalar * rBody.mass));
                                }

                            }
                            else
                            {
                                // The force is 10 × scalar × mass, so every body gets the same
                                // push per unit of mass. Example: scalar 1 and mass 2 give a force
                                // of 20.
                                rBody.AddForce(new Vector2(0.0f,10.0f * m_ObjectForceScalar * rBody.mass));
                            }
                        }
                        else
                        {
                            rBody.AddForce(new Vector2(0.0f,10.0f * m_ObjectForceScalar * rBody.mass));
                        }

                    }
                    // The list is cleared so each body is launched once per bounce.
                    m_CollidedObjects.Clear();
                }
                break;
            case SquashState.Releasing:
                // BounceTime(1) is 1, so by m_ReleaseTime the size factor has fallen to 0 and the
                // fish returns to Normal with its timer at 0.
                sizeFactor = 1.0f - BounceTime(Mathf.Min((m_Timer)/m_ReleaseTime,1.0f));
                if(sizeFactor <= 0)
                {
                    m_SquashState = SquashState.Normal;
                    m_Timer = 0.0f;
                }
                break;
        }
        // The timer stays frozen at 0 in Normal, which the first-frame sound check relies on.
        if(m_SquashState != SquashState.Normal)
        {
            m_Timer += Time.deltaTime;
        }

        m_PupilLeft.m_LookType = (m_SquashState == SquashState.Normal ? Pupil.Looktype.Player : Pupil.Looktype.Left);
        m_PupilLeft.m_AllowParentControl = (m_SquashState == SquashState.Normal);

        m_PupilRight.m_LookType = (m_SquashState == SquashState.Normal ? Pupil.Looktype.Player : Pupil.Looktype.Right);
        m_PupilRight.m_AllowParentControl = (m_SquashState == SquashState.Normal);

        // Example at size factor 1 with the defaults: X 1.1 and Y 0.5 for the body, and their
        // inverses (about 0.909 and 2.0) for the face parts.
        float increaseXFraction = 1.0f + m_MaxXStretchFraction * sizeFactor;
        float decreaseYFraction = 1.0f - m_MaxYSquashFraction * sizeFactor;

        float decreaseXFraction = 1.0f/increaseXFraction;
        float increaseYFraction = 1.0f/decreaseYFraction;


        Vector3 bodyScale = m_InitialScale;


        bodyScale.x *= increaseXFraction;
        bodyScale.y *= decreaseYFraction;

        // The body scale is assigned only when it has changed.
        if(m_Transform.localScale != bodyScale)
        {
            m_Transform.localScale = bodyScale;
        }

        Vector3 scale = m_EyeScale;
        scale.x *= decreaseXFraction;
        scale.y *= increaseYFraction;

        m_EyeLeft.localScale = scale;
        m_EyeRight.localScale = scale;


        Vector3 scale2 = m_EyeScale;
        scale2.x *= decreaseXFraction;
        scale2.y *= increaseYFraction;

        m_EyeRight.localScale = scale2;


        Vector3 mouthScale = m_MouthScale;
        mouthScale.x *= decreaseXFraction;
        mouthScale.y *= increaseYFraction;

        m_Mouth.localScale = mouthScale;

        Vector3 flipperScale = m_FlipperScale;
        flipperScale.x *= decreaseXFraction;
        flipperScale.y *= increaseYFraction;

        m_FlipperLeft.localScale = flipperScale;
        m_FlipperRight.localScale = flipperScale;

        m_FinOscillator.Update(Time.deltaTime);
        m_FlipperLeft.localRotation = Quaternion.Euler(0, 0, m_FinOscillator.Offset);
        // The right flipper gets the negated angle, so the two fins flap as a mirrored pair.
        m_FlipperRight.localRotation = Quaternion.Euler(0,0,-m_FinOscillator.Offset);
    }

    public void ForceCycleState()
    {
        m_ForceCycleStates = !m_ForceCycleStates;
    }
    public void TriggerBounce()
    {
        if(m_SquashState == SquashState.Normal)
        {
            m_SquashState = SquashState.Squashing;
        }
    }

    /// <summary>
    /// Any trigger entry starts a squash from Normal. A collider that enters during Releasing is
    /// not recorded, and the Contains check keeps each collider in the list once.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider)
    {
        if(m_SquashState == SquashState.Normal)
        {
            m_SquashState = SquashState.Squashing;
        }

        if((m_SquashState != SquashState.Releasing) && !m_CollidedObjects.Contains(collider))
        {
            m_CollidedObjects.Add(collider);
        }
    }
    /// <summary>
    /// An ease-out bounce built from four parabolas with coefficient 121/16. The curve rises from 0
    /// to 1 by t = 4/11, then dips to 0.75, 0.9375 and 0.984375 before ending at 1 for t = 1.
    /// Example: t = 6/11 returns 0.75, which gives a release size factor of 0.25.
    /// </summary>
    float BounceTime(float time)
    {
        if(time < 4/11.0f)
        {
            return (121 * time * time)/16.0f;
        }
        else if(time < 8/11.0f)
        {
            time -= (6/11.0f);
            return (121 * time * time)/16.0f + 0.75f;
        }
        else if(time < 10/11.0f)
        {
            time -= (9/11.0f);
            return (121 * time * time)/16.0f + .9375f;
        }
        else
        {
            time -= (21/22.0f);
            return (121 * time * time)/16.0f + .984375f;
        }
    }
}
