/*
 * Drives a treasure chest that pops open to reveal one of four powerups. OnEnable resets it to
 * closed and picks the powerup from a saved override, a random choice, or the inspector setting.
 * UnlockChest runs when the player's body enters the trigger with a powerup state of Max. It
 * reveals the parts, sets the powerup sprite, starts the opening coroutine and notifies the game
 * controller. The coroutine advances the open fraction and the unlock time. UpdateAnimation turns
 * those two values into lid, inside, light and powerup poses relative to the transforms cached in
 * Awake.
 */
using UnityEngine;
using System.Collections;

public class ChestScript : MonoBehaviour
{
    public enum PowerupType
    {
        Balloon = 0,
        Rocket= 1,
        Jockey= 2,
        Magnet= 3,

        /// <summary>
        /// Max is the count of real powerups. It serves as the exclusive upper bound of the random
        /// pick and as the powerup state the trigger requires.
        /// </summary>
        Max = 4,
        RandomPowerup = 5
    }

    public Transform m_ChestLid;
    public Transform m_LidInside;
    public Transform m_LidLight;
    public Transform m_Powerup;

    public ParticleSystem m_Confetti;
    public ParticleSystem m_RayParticles;

    public bool m_IsUnlocked = false;
    public bool m_OpenOnEnable = false;
    public float m_OpenDelay = 0.0f;
    public PowerupType m_PowerupType;
    float m_TimeSinceUnlock;

    public float m_OpenSpeedScalar = 1.0f;
    public float m_PowerupMaxHeight = 10;
    public float m_PowerupFadeInTime = 0.2f;
    public float m_PowerupPopupTime = 0.5f;
    public float m_PowerupPopupDelay = 0.2f;

    float m_OpenFraction;

    Vector3 m_InitialLidPosition;
    Vector3 m_InitialLidScale;
    Vector3 m_InitialLidInsidePosition;
    Vector3 m_InitialLidInsideScale;
    /// <summary>
    /// Rest poses cached in Awake. Every animation frame is computed from these, so each reopening
    /// starts from the same pose.
    /// </summary>
    Vector3 m_InitialPowerupPosition;

    tk2dSprite m_LidLightSprite;
    tk2dSprite m_PowerupSprite;

    Transform m_Transform;

    /// <summary>
    /// Sprite heights read in Awake; they scale how far the lid and the inside rise.
    /// </summary>
    float m_ChestLidHeight;
    float m_ChestInsideHeight;
    int m_ChestLidDefaultSortingOrder;

    PowerupType m_ActualPowerupType;

    public Transform CachedTransform { get { return m_Transform; } }
    public PowerupType SelectedPowerupType { get { return m_ActualPowerupType; } }

    void Awake()
    {
        m_Transform = transform;
        m_InitialLidInsidePosition = m_LidInside.localPosition;
        m_InitialLidPosition = m_ChestLid.localPosition;
        if(m_Powerup)
        {
            m_InitialPowerupPosition = m_Powerup.localPosition;
        }

        if (m_Powerup)
        {
            m_PowerupSprite = m_Powerup.GetComponent<tk2dSprite>();
        }
        if(m_LidLight)
        {
            m_LidLightSprite = m_LidLight.GetComponent<tk2dSprite>();
        }
        m_InitialLidInsideScale = m_LidInside.localScale;
        m_InitialLidScale = m_ChestLid.localScale;

        m_ChestLidHeight = m_ChestLid.GetComponent<tk2dSprite>().GetBounds().size.y;
        m_ChestInsideHeight = m_LidInside.GetComponent<tk2dSprite>().GetBounds().size.y;

        // Saved so that OnEnable can undo the sorting change UnlockChest makes for the confetti.
        m_ChestLidDefaultSortingOrder = m_ChestLid.renderer.sortingOrder;
    }

    public void UnlockChest()
    {
        // Guard so a second trigger contact neither restarts the sequence nor counts the
        // achievement again.
        if (!m_IsUnlocked)
        {
            m_IsUnlocked = true;
            m_Powerup.gameObject.SetActive(true);
            m_LidLight.gameObject.SetActive(true);
            m_LidInside.gameObject.SetActive(true);

            if (m_Confetti)
            {
                m_Confetti.Play();
                // Set one below the confetti so the confetti draws over the lid.
                m_ChestLid.renderer.sortingOrder = m_Confetti.renderer.sortingOrder - 1;
            }

            // A type without a case here keeps the sprite and transform it had before.
            switch (m_ActualPowerupType)
            {
                case PowerupType.Balloon:
                    m_PowerupSprite.SetSprite("powerupBalloon");
                    m_PowerupSprite.transform.localScale = new Vector3(0.75f, 0.75f, 1);
                    m_PowerupSprite.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case PowerupType.Rocket:
                    m_PowerupSprite.SetSprite("rocket");
                    m_PowerupSprite.transform.localScale = new Vector3(1, 1, 1);
                    m_PowerupSprite.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case PowerupType.Jockey:
                    m_PowerupSprite.SetSprite("powerupCarrot");
                    m_PowerupSprite.transform.localScale = new Vector3(1.25f, 1.25f, 1);
                    m_PowerupSprite.transform.localEulerAngles = new Vector3(0, 0, -45);
                    break;
                case PowerupType.Magnet:
                    m_PowerupSprite.SetSprite("magnet");
                    m_PowerupSprite.transform.localScale = new Vector3(1, 1, 1);
                    m_PowerupSprite.transform.localEulerAngles = new Vector3(0, 0, -45);
                    break;
            }

            // A zero delay means the lid starts opening this frame.
            StartCoroutine("OpenSequence", 0.0f);
            GameController.SharedController.TriggerChestOpenSequence(this);

            GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.TreasureHunter, 4);
        }
    }

    void OnEnable()
    {
        if (m_LidLight)
        {
            m_LidLight.gameObject.SetActive(false);
        }
        m_LidInside.gameObject.SetActive(false);
        if (m_Powerup)
        {
            m_Powerup.gameObject.SetActive(false);
        }
        m_OpenFraction = 0.0f;
        m_TimeSinceUnlock = 0;
        m_IsUnlocked = false;
        // Called with the fraction and time at zero so the chest shows closed before any coroutine
        // runs.
        UpdateAnimation();

        m_ChestLid.renderer.sortingOrder = m_ChestLidDefaultSortingOrder;

        // A stored value of 1 to 4 forces the type one below it, so 3 gives Jockey. A value of 0,
        // which is also the default when the key is missing, leaves the normal choice in place, as
        // do values above 4.
        int forcedPowerupType = PlayerPrefs.GetInt("forceChestType");
        if (forcedPowerupType != 0 && forcedPowerupType <= (int)PowerupType.Max)
        {
            m_ActualPowerupType = (PowerupType)(forcedPowerupType - 1);
        }
        else if (m_PowerupType == PowerupType.RandomPowerup)
        {
            // Integer Random.Range excludes its upper bound, so this picks 0 to 3, one of the four
            // real powerups.
            m_ActualPowerupType = (PowerupType)Random.Range(0, (int)PowerupType.Max);
        }
        else
        {
            m_ActualPowerupType = m_PowerupType;
        }

        if (m_OpenOnEnable)
        {
            StartCoroutine("OpenSequence", m_OpenDelay);
        }
    }

    void OnDisable()
    {
        if (m_Confetti)
        {
            m_Confetti.Stop();
        }
    }

    IEnumerator OpenSequence(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // The sound plays only for chests opened by unlocking, not for those that open on enable.
        if (SFXManager.SharedManager && !m_OpenOnEnable)
        {
            SFXManager.SharedManager.PlayChestOpenSound();
        }

        m_LidInside.gameObject.SetActive(true);

        // The loop never exits. It keeps running after the fraction reaches 1 so that the powerup
        // popup and fade, driven by m_TimeSinceUnlock, keep updating. It ends only when the
        // coroutine is stopped or the object is deactivated.
        while (true)
        {
            // Advances by a fixed step per rendered frame rather than by scaled frame time, so the
            // chest keeps opening while Time.timeScale is 0. With a step of 0.02 and a scalar of
            // 1, the chest is fully open after 50 frames.
            m_OpenFraction = Mathf.Min(m_OpenFraction + (Time.fixedDeltaTime * m_OpenSpeedScalar), 1);
            m_TimeSinceUnlock += Time.fixedDeltaTime;
            UpdateAnimation();

            if (m_RayParticles)
            {
                // While time is paused the particle systems do not advance on their own, so they
                // are stepped by hand and kept playing.
                if (m_RayParticles.isPlaying && Time.timeScale == 0.0f)
                {
                    m_RayParticles.Simulate(Time.fixedDeltaTime, true, false);
                    m_RayParticles.Play();
                }
                // This check sits inside the ray-particle check, so the confetti is only stepped
                // by hand when m_RayParticles is assigned.
                if (m_Confetti && m_Confetti.isPlaying && Time.timeScale == 0.0f)
                {
                    m_Confetti.Simulate(Time.fixedDeltaTime, true, false);
                    m_Confetti.Play();
                }
            }

            yield return null;
        }
    }

    void UpdateAnimation()
    {
        float bounceTime = MathHelpers.BounceTime(m_OpenFraction);
        // The lid squashes to 30% of its height when bounceTime is 1.
        float heightFlattening = 1 - 0.7f * bounceTime;

        Vector3 lidPosition = m_InitialLidPosition;
        // At a bounceTime of 1 the lid rises 0.6 of its height (half its height times 1.2).
        lidPosition.y += ((m_ChestLidHeight/2) * (bounceTime * 1.2f));
        m_ChestLid.localPosition = lidPosition;

        Vector3 lidScale = m_InitialLidScale;
        lidScale.y *= heightFlattening;
        m_ChestLid.localScale = lidScale;

        Vector3 lidInsidePosition = m_InitialLidInsidePosition;
        lidInsidePosition.y += (m_ChestInsideHeight / 2) * bounceTime;
        m_LidInside.localPosition = lidInsidePosition;

        Vector3 lidInsideScale = m_InitialLidInsideScale;
        // The inside's scale follows bounceTime directly, so it grows from zero height when
        // closed.
        lidInsideScale.y *= bounceTime;
        m_LidInside.localScale = lidInsideScale;

        const float kLidLightFadeStart = 0.5f;
        // The light fades in over the first half of opening: a fraction of 0.25 gives alpha 0.5.
        // From 0.5 on the color is no longer written and keeps its last value.
        if (m_OpenFraction < kLidLightFadeStart && m_LidLightSprite != null)
        {
            m_LidLightSprite.color = new Color(1, 1, 1, (m_OpenFraction / kLidLightFadeStart));
        }

        float timePastPoppedUp = Mathf.Clamp01((m_TimeSinceUnlock - m_PowerupPopupDelay) / m_PowerupPopupTime);
        // Eases from 0 to 1: (1 - sin(π/2 + tπ))/2 equals (1 - cos(tπ))/2, so t = 0.5 gives 0.5.
        // With the default delay of 0.2 and popup time of 0.5, the powerup reaches half of
        // m_PowerupMaxHeight at 0.45 s and the top at 0.7 s.
        float timeToPowerupPopupUp = (1 - Mathf.Sin(Mathf.PI/2 + (timePastPoppedUp * Mathf.PI))) / 2;
        Vector3 powerupPosition = m_InitialPowerupPosition;
        powerupPosition.y += m_PowerupMaxHeight * timeToPowerupPopupUp;
        if (m_Powerup)
        {
            m_Powerup.localPosition = powerupPosition;
            // Alpha ramps up over m_PowerupFadeInTime once the popup delay has passed; with the
            // defaults it is fully opaque at 0.4 s.
            m_PowerupSprite.color = new Color(1, 1, 1, Mathf.Clamp01((m_TimeSinceUnlock - m_PowerupPopupDelay) / m_PowerupFadeInTime));
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Unlocks only for the player's body, only when the horse's powerup state is Max, and not
        // while the horse is dead.
        if (collision.rigidbody2D == GameController.SharedController.PlayerRigidBody && 
            GameController.SharedController.PlayerHorse.PowerUpState == PowerupType.Max &&
            GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
        {
            UnlockChest();
        }
    }
}
