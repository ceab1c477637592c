/*
 * Positions an orthographic camera in every LateUpdate and drives screen shake and post-process
 * blur along with it. Each frame LateUpdate picks one mode, in this priority: the chest sequence,
 * the death sequence, a frozen game-over view, and otherwise a smoothed follow of the player. The
 * follow mode's offsets, zoom and height correction are exponential filters kept in fields across
 * frames. In intro states the position and size come from a ScriptedCameraSequence instead.
 * TriggerScreenShake arms a timer that UpdateShake turns into a random offset and blur settings,
 * and every mode finishes by invoking the static OnCameraUpdate callback.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

public class GameCamera : MonoBehaviour
{
    [System.NonSerializedAttribute]
    public bool m_DebugCameraActive = false;
    [System.NonSerializedAttribute]
    public bool m_DebugZoomEnabled = false;
    [System.NonSerializedAttribute]
    public bool m_LockDebugYAxis = false;
    [System.NonSerializedAttribute]
    public bool m_AutoScroll = false;
    [System.NonSerializedAttribute]
    private Vector2 m_CameraOffset = Vector2.zero;
    [System.NonSerializedAttribute]
    public bool m_BlurOnShake = false;
    /// <summary>
    /// Lower end of the player height range that LateUpdate maps to a 0..1 height factor;
    /// m_MaxPlayerHeight is the upper end, so the two must differ.
    /// </summary>
    [System.NonSerializedAttribute]
    public float m_BasePlayerHeight = 0.0f;

    public float m_BaseHeight = 3.0f;

    /// <summary>
    /// Vertical distance the camera is pulled down at full height factor, further scaled by the
    /// filtered opposite scale.
    /// </summary>
    public float m_MaxHeightOffset = 40.0f;
    public float m_GameFinishedOffset = 0.35f;
    public float m_HeightOffsetOppositeScale = 1.0f;
    public float m_HeightOffsetOppositeScaleOcean = 1.0f;
    /// <summary>
    /// Per-frame blend weight that moves the filtered opposite scale toward the ocean or non-ocean
    /// value; 1 switches instantly.
    /// </summary>
    public float m_HeightOffsetFilterFactor = 0.05f;
    /// <summary>
    /// Height-factor weight used while the player rises, while m_HeightFilterFactorDecrease applies
    /// as it falls; with the defaults (1.0 up, 0.05 down) the camera tracks climbs at once but
    /// eases back down.
    /// </summary>
    public float m_HeightFilterFactorIncrease = 1.0f;
    public float m_HeightFilterFactorDecrease = 0.05f;
    public float m_IntroZoom = 0.5f;
    public float m_CharacterSelectZoom = 1.2f;
    public float m_ChestSequenceZoom = 1.2f;
    public float m_CharacterSelectYOffset = 0.2f;
    public float m_GlobalCameraScale = 1.0f;
    public float m_MinimumCameraHeight = -10.0f;
    /// <summary>
    /// Fraction of the view width the camera sits ahead of the player while playing; at 0.375 the
    /// player appears 0.125 of the width from the left edge.
    /// </summary>
    public float m_BasePlayerXOffsetScale = 0.375f;
    public float m_AutoScrollSpeed = 1.0f;
    public ScriptedCameraSequence m_IntroCameraSequence;
    public float m_MaxPlayerHeight = 5.0f;
    public float m_BoostOfsetDistance = 0.0f;
    public float m_PlayerPositionSmoothing = 1.0f;
    public ScreenShakeCause m_ScreenShakeCause = ScreenShakeCause.Collision;
    public float m_MotionBlurScale = 1.0f;

    /// <summary>
    /// Indexed by (int)ScreenShakeCause, so each array needs one entry per cause before Max.
    /// </summary>
    public float[] m_ScreenshakeScalars = new float[(int)ScreenShakeCause.Max];
    public float[] m_BlurScalars = new float[(int)ScreenShakeCause.Max];

    private float m_CameraZoom = 1.0f;
    /// <summary>
    /// Z the camera had at Awake; the follow mode writes it back after adding offsets, so smoothing
    /// never moves the camera in depth.
    /// </summary>
    private float m_ZPos;
    /// <summary>
    /// Filtered copy of the 0..1 height factor, carried across frames.
    /// </summary>
    private float m_HeightFactor;
    private float m_ShakeTimer = 0.0f;
    private float m_ShakeScale = 5.0f;
    private float m_MaxShake = 0.0f;
    private float m_DebugZoom = 0.0f;
    private float m_DeathSequenceTimer = 0.0f;
    private float m_DeathZoomTimer = 0.0f;
    private float m_ChestSequenceStartZoom = 0.0f;
    /// <summary>
    /// Stamped by TriggerScreenShake for every cause except Collision; UpdateShake sets blur from
    /// the cause only within 0.4 seconds of it.
    /// </summary>
    private float m_LastMajorCollisionTime = 0.0f; 
    /// <summary>
    /// Smoothed blend between m_HeightOffsetOppositeScale and m_HeightOffsetOppositeScaleOcean,
    /// starting at the ocean value in Awake.
    /// </summary>
    private float m_FilteredHeightOffsetOppositeScale;

    private Vector3 m_SmoothedPlayerPosition = Vector3.zero;
    private Vector3 m_ChestSequenceStartPosition;
    private Vector3 m_DebugCameraOffset = Vector2.zero;
    /// <summary>
    /// Unshaken follow target from the last normal frame; the game-over mode holds the camera
    /// there.
    /// </summary>
    private Vector3 m_PreviousTargetPosition;
    private Vector3 m_MousePositionLastFrame = Vector3.zero;

    private bool m_WasDoubleTouchActive = false;
    private bool m_WasMouseDownLastFrame = false;

    private float m_DoubleTouchDistanceLastFrame = 0.0f;
    private float m_DeadBlurTimer = 0.0f;

    private Camera m_MainCamera;
    private Transform m_Transform;

    public delegate void CameraFunction();

    /// <summary>
    /// Static, so all GameCamera instances share one callback list; it is invoked after the
    /// transform has been moved for the frame.
    /// </summary>
    public static CameraFunction OnCameraUpdate;

    public float CurrentZoom { get{ return m_CameraZoom; } }
    public float IntroZoom { get{ return m_IntroZoom; } }

    public Transform CachedTransform { get{ return m_Transform; } }

    /// <summary>
    /// Declaration order is a priority: a shake replaces the current cause only when idle or when
    /// the new cause has a higher value, so Death outranks Explosion, Collision and Rocket. Max
    /// sizes the scalar arrays.
    /// </summary>
    public enum ScreenShakeCause : int
    {
        Rocket,
        Collision,
        Explosion,
        Death,
        Max
    }
    /// <summary>
    /// Caches the components and the starting z, subscribes to scripted-sequence events, and seeds
    /// the filtered scale with the ocean value.
    /// </summary>
    void Awake()
    {
        m_MainCamera = GetComponent<Camera>();
        m_Transform = transform;
        m_ZPos = m_Transform.position.z;
        ScriptedCameraSequence.OnScriptedCameraSequenceEvent += OnScriptedEvent;
        m_FilteredHeightOffsetOppositeScale = m_HeightOffsetOppositeScaleOcean;

    }

    public void ResetDebugCamera()
    {
        m_DebugCameraOffset = Vector2.zero;
        m_DebugZoom = 0.0f;
    }

    public void EnableDebugCamera()
    {
        // The offset and zoom are only reset on activation, so repeated calls keep the current
        // debug view.
        if(!m_DebugCameraActive)
        {
            ResetDebugCamera();
            m_DebugCameraActive = true;
        }
    }

    /// <summary>
    /// Starts or restarts a shake. The newest call always sets strength and duration, even when it
    /// is weaker than a running shake, but the recorded cause changes only when no shake is running
    /// or the new cause ranks higher. Example: during a Death shake, a Collision call with a scaled
    /// strength of 2 and a duration of 0.3 keeps the cause as Death but shakes at 2 for 0.3
    /// seconds.
    /// </summary>
    public void TriggerScreenShake(float strength, float duration, ScreenShakeCause cause, bool useScalars = true)
    {
        if(useScalars)
        {
            // Per-cause multiplier; a scalar of 0 silences that cause's shake, and UpdateShake
            // then also skips starting blur for it.
            strength *= m_ScreenshakeScalars[(int)cause];
        }
        if(cause != ScreenShakeCause.Collision)
        {
            m_LastMajorCollisionTime = Time.time;
        }
        if(m_ShakeTimer <= 0 || (int)cause > (int)m_ScreenShakeCause)
        {
            m_ScreenShakeCause = cause;
        }
        m_ShakeScale = strength;
        m_ShakeTimer = duration;
        m_MaxShake = duration;
    }

    /// <summary>
    /// Reacts to named events from ScriptedCameraSequence; only "screenshake" does anything, giving
    /// a fixed Collision shake that ignores the per-cause scalars.
    /// </summary>
    public void OnScriptedEvent(string eventName)
    {
        switch(eventName)
        {
            case "screenshake":
                TriggerScreenShake(1.0f, 0.5f, ScreenShakeCause.Collision, false);
                break;
        }
    }

    public void OnChestUnlockSequenceActivate()
    {
        // Captures where the camera was and how far it was zoomed when the chest sequence starts.
        m_ChestSequenceStartPosition = m_Transform.position;
        m_ChestSequenceStartZoom = m_CameraZoom;
    }

    /// <summary>
    /// Captures the same values for the death sequence, which lerps away from this position and
    /// zoom, and restarts both death timers so the tween and zoom begin at zero.
    /// </summary>
    public void OnDeathSequenceActivate()
    {
        m_ChestSequenceStartPosition = m_Transform.position;
        m_ChestSequenceStartZoom = m_CameraZoom;
        m_DeathSequenceTimer = 0.0f;
        m_DeathZoomTimer = 0.0f;
    }

    /// <summary>
    /// Places the camera directly at GameController's chest-sequence position and zoom each frame,
    /// with no smoothing or shake.
    /// </summary>
    void UpdateChestSequence()
    {
        m_Transform.position = GameController.SharedController.ChestOpenSequenceCameraPosition;

        float cameraZoom = GameController.SharedController.ChestSequenceZoom;
        m_MainCamera.orthographicSize = (25.0f / cameraZoom) * m_GlobalCameraScale;
        OnCameraUpdate();
    }

    /// <summary>
    /// Death camera: moves from the captured start toward a point half a unit above the horse and
    /// zooms toward 1.5 while the horse falls. It lets the zoom ease back and switches the game to
    /// GameOver once the horse stops falling or lands in water. Timers use unscaled time, so a
    /// lowered time scale does not stall the sequence.
    /// </summary>
    void UpdateDeadSequence()
    {
        Horse horse = GameController.SharedController.PlayerHorse;
        m_DeathSequenceTimer += Time.unscaledDeltaTime;

        // The zoom timer grows while the horse falls and shrinks at half that rate otherwise; it
        // is clamped to 0..1 below.
        if(horse.CurrentVelocity.y < 0.0f && !horse.HasHitWater)
        {
            m_DeathZoomTimer += Time.unscaledDeltaTime;
        } 
        else
        {
            m_DeathZoomTimer -= Time.unscaledDeltaTime * 0.5f; 

            // Checked so that SetGameState runs once rather than on every later frame.
            if (GameController.CurrentGameState != GameController.GameState.GameOver)
            {
                GameController.SharedController.SetGameState( GameController.GameState.GameOver );
            }
        }

        m_DeathZoomTimer = Mathf.Clamp01(m_DeathZoomTimer);
        // Reaches 1 after half a second of the death sequence and drives the position tween.
        float tweenBlur = Mathf.Clamp01(m_DeathSequenceTimer * 2.0f);

        if (horse.CurrentVelocity.y < 0.0f && !horse.HasHitWater)
        {
			m_DeadBlurTimer	= 0.0f;
            GameController.SharedController.m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.RadialBlur, false);
            float radialBlur = Mathf.Clamp01(m_DeathZoomTimer * 2.0f);
            // Triangle curve: the sample distance rises from 0 to 4 as radialBlur goes from 0 to
            // 0.5, then falls back to 0 at 1; for example, radialBlur 0.25 and 0.75 both give 2.
            GameController.SharedController.m_PostProcessRenderer.m_RadialSampleDist = 4.0f * (radialBlur > 0.5f ? 1.0f - (radialBlur - 0.5f) / 0.5f : radialBlur / 0.5f);
        }
		else if(horse.HasHitWater && GameController.CurrentGameState == GameController.GameState.GameOver)
		{
			// Uses scaled time, unlike the other death timers; the blur reaches its full 3 after
			// half a second.
			m_DeadBlurTimer	= Mathf.Clamp01( m_DeadBlurTimer + Time.deltaTime * 2.0f );
            GameController.SharedController.m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Blur, false);
            GameController.SharedController.m_PostProcessRenderer.m_BlurX = 3.0f * m_DeadBlurTimer;
            GameController.SharedController.m_PostProcessRenderer.m_BlurY = 3.0f * m_DeadBlurTimer;
		}
        else
        {
            // Outside both cases the radial blur fades toward 0 by one unit per second.
            GameController.SharedController.m_PostProcessRenderer.m_RadialSampleDist = Mathf.Max(0.0f, GameController.SharedController.m_PostProcessRenderer.m_RadialSampleDist - Time.deltaTime);
        }
        Vector3 finalPosition = Vector3.Lerp(m_ChestSequenceStartPosition, horse.transform.position + new Vector3(0.0f, 0.5f, 0.0f), MathHelpers.EaseValueIn(tweenBlur, 1.0f));
        // Keeps the captured depth, since the horse's z would otherwise be lerped in.
        finalPosition.z = m_ChestSequenceStartPosition.z;

        finalPosition += UpdateShake();
        // Zoom curve is a smooth ease once in water and a bounce while still airborne; both take
        // the zoom timer doubled, so full zoom needs 0.5 on that timer.
        float time = horse.HasHitWater ? MathHelpers.EaseValueInOut(Mathf.Clamp01(m_DeathZoomTimer * 2.0f), 1.0f) : MathHelpers.BounceTime(Mathf.Clamp01(m_DeathZoomTimer * 2.0f));
        float cameraZoom = Mathf.Lerp(m_ChestSequenceStartZoom, 1.5f, time);
        m_MainCamera.orthographicSize = (25.0f / cameraZoom) * m_GlobalCameraScale;
        float orthoSize = 2.0f * m_MainCamera.orthographicSize;
        // Keeps the bottom edge of the view at or above m_MinimumCameraHeight: at zoom 1.5 and
        // scale 1 the half-height is 25/1.5 ≈ 16.7, so y cannot drop below the minimum plus 16.7.
        finalPosition.y = Mathf.Max(finalPosition.y, m_MinimumCameraHeight + (orthoSize * 0.5f));
        m_Transform.position = finalPosition;
        OnCameraUpdate();
    }

    /// <summary>
    /// Runs after objects have moved in Update; paused frames leave the camera untouched.
    /// </summary>
    void LateUpdate()
    {
        if(GameController.IsPaused)
        {
            return;
        }

        bool introSequence = false;
        // The Intro state and both legal screens hand the position and size to the scripted intro
        // sequence further down.
        if(GameController.CurrentGameState == GameController.GameState.Intro || GameController.CurrentGameState == GameController.GameState.LegalScreen || GameController.CurrentGameState == GameController.GameState.LegalScreen2)
        {
            introSequence = true;
        }

        Horse playerHorse = GameController.SharedController.PlayerHorse;
        Vector3 mouseInput = Input.mousePosition;
        bool isDoubleTouchInput = false;

        bool characterSelect = false;

        if(GameController.CurrentGameState == GameController.GameState.CharacterSelect || GameController.CurrentGameState == GameController.GameState.Tutorial || GameController.CurrentGameState == GameController.GameState.Options || GameController.CurrentGameState == GameController.GameState.Trophies || GameController.CurrentGameState == GameController.GameState.Shop)
        {
            characterSelect = true;
        }

        // Menu states share the character-select zoom; all other states, Playing included, target
        // m_IntroZoom unless a case below changes it.
        float zoom = characterSelect ? m_CharacterSelectZoom : m_IntroZoom;

        Vector2 playerOffset = new Vector2(0, 0);
        float heightFactor = 0;
        float updateFactor = 0.1f;
        // Measured from last frame's orthographic size, before this frame sets a new one.
        float camOrthoHeight = 2.0f * m_MainCamera.orthographicSize;
        float camOrthoWidth = camOrthoHeight * m_MainCamera.aspect;

        Vector3 finalPosition = Vector3.zero;
        float zoomLerp = 1.0f;
        float camOffsetYLerp = 1.0f;
        float camOffsetXLerp = 1.0f;

        // Per-frame blend weights for the exponential filters below, so smoothing speed depends on
        // frame rate; when airborne (SurfaceState None) the x weight drops to 0.01 for a slower
        // horizontal drift.
        zoomLerp = 0.01f;
        camOffsetXLerp = (playerHorse != null && playerHorse.CurrentSurfaceState == Horse.SurfaceState.None) ? 0.01f : 0.02f;
        camOffsetYLerp = 0.005f;

        // The special modes return early, so the debug input and last-frame input fields are not
        // refreshed on those frames.
        if (GameController.ChestOpenState != GameController.ChestOpenSequenceState.Inactive)
        {
            UpdateChestSequence();
            return;
        }

        // Hands over to the death camera only once the dead horse is falling or in water; before
        // that, the follow code below handles a dead horse.
        if (playerHorse != null && playerHorse.CurrentControlState == Horse.ControlState.Dead && (playerHorse.CurrentVelocity.y < 0.0f || playerHorse.HasHitWater))
        {
            UpdateDeadSequence();
            return;
        }
       
        if (GameController.CurrentGameState == GameController.GameState.GameOver)
        {
            // Holds the last unshaken target while still applying any running shake.
            finalPosition = m_PreviousTargetPosition;
            finalPosition += UpdateShake();
            m_Transform.position = finalPosition;
            if(OnCameraUpdate != null)
            {
                OnCameraUpdate();
            }
            return;
        }

        if(m_DebugCameraActive)
        {
            // Weights of 0 freeze the zoom and offsets at their current values while debugging;
            // character select and tutorial still override them to 1 below.
            zoomLerp = 0.0f;
            camOffsetXLerp = 0.0f;
            camOffsetYLerp = 0.0f;

            if(Input.touchCount == 2)
            {
                isDoubleTouchInput = true;
                Vector2 touch1Pos = Input.GetTouch(0).position;
		        Vector2 touch2Pos = Input.GetTouch(1).position;

		        float diff = Vector2.Distance(touch1Pos, touch2Pos);

		        // The previous frame must also have had two touches, so the first frame of a pinch
		        // only records the distance.
		        if(m_WasDoubleTouchActive && m_DebugZoomEnabled)
                {
			        // Example: fingers moving 20 pixels further apart add 1.0 to the debug zoom,
			        // which stays within 0.05..10.
			        m_DebugZoom += (diff - m_DoubleTouchDistanceLastFrame) * 0.05f;
			        m_DebugZoom = Mathf.Clamp(m_DebugZoom, 0.05f, 10.0f);
		        }

		        m_DoubleTouchDistanceLastFrame = diff;
            }
            else if(Input.GetMouseButton(0))
            {
                if(m_WasMouseDownLastFrame)
                {
                    // Setting last frame's y to the current y makes the vertical drag delta zero.
                    if(m_LockDebugYAxis)
                    {
                        m_MousePositionLastFrame.y = mouseInput.y;
                    }
                    // The camera moves opposite to the drag, at 0.1 units per pixel.
                    m_DebugCameraOffset -= (mouseInput - m_MousePositionLastFrame) * 0.1f;
                }
            }
        }

        Vector3 playerPos = GameController.CurrentPlayerPosition;
        // Example: base 0, max 5 and player y 2.5 give 0.5; heights outside the range clamp to 0
        // or 1.
        heightFactor = Mathf.Clamp01((playerPos.y - m_BasePlayerHeight) / (m_MaxPlayerHeight - m_BasePlayerHeight));

        finalPosition = playerPos;

        if(playerHorse != null && playerHorse.CurrentControlState == Horse.ControlState.Dead)
        {
            // Dead but not yet handed to the death camera: shift up by a quarter of the view, and
            // once in water stop horizontal drift by zeroing the x weight.
            playerOffset = new Vector2(0, camOrthoHeight * 0.25f);
            camOffsetXLerp = playerHorse.HasHitWater ? 0.0f : 0.005f;
        }
        else if(playerHorse != null && playerHorse.m_HasFinishedGame)
        {
            playerOffset = new Vector2(camOrthoWidth * m_GameFinishedOffset, camOrthoHeight * 0.25f);
            // After the game is finished the target zoom drops to 0.6, which widens the view.
            zoom = 0.6f;
        }
        else if(GameController.CurrentGameState == GameController.GameState.Playing)
        {
            // In any other state the target offset stays zero, apart from boost, so the camera
            // re-centres on the player.
            playerOffset = new Vector2(camOrthoWidth * m_BasePlayerXOffsetScale, camOrthoHeight * 0.25f);
        }

        if(playerHorse != null && playerHorse.CurrentControlState == Horse.ControlState.Accelerating)
        {
            playerOffset.x += GameController.SharedController.PlayerHorse.BoostRatio * m_BoostOfsetDistance;
        }

        // A falling height factor uses the decrease weight and a rising one uses the increase
        // weight.
        if(heightFactor < m_HeightFactor)
        {
            updateFactor = m_HeightFilterFactorDecrease;
        }
        else
        {
            updateFactor = m_HeightFilterFactorIncrease;
        }
        float heightOffsetUpdateFactor = m_HeightOffsetFilterFactor;

        // Character select and tutorial snap every filter instantly and add an extra upward
        // offset.
        if(GameController.CurrentGameState == GameController.GameState.CharacterSelect || GameController.CurrentGameState == GameController.GameState.Tutorial)
        {
            updateFactor = 1.0f;
            heightOffsetUpdateFactor = 1.0f;
            zoomLerp = 1.0f;
            camOffsetXLerp = 1.0f;
            camOffsetYLerp = 1.0f;
            playerOffset.y += m_CharacterSelectYOffset;
        }

        // Exponential filters: new = target·w + old·(1−w). Example: a zoom of 1.0 moving toward
        // 0.5 with w 0.01 becomes 0.995 after one frame.
        m_HeightFactor = updateFactor * heightFactor + (1.0f - updateFactor) * m_HeightFactor;
        m_CameraZoom = zoom * zoomLerp + (1.0f - zoomLerp) * m_CameraZoom;
        m_CameraOffset.x = playerOffset.x * camOffsetXLerp + (1.0f - camOffsetXLerp) * m_CameraOffset.x;
        m_CameraOffset.y = playerOffset.y * camOffsetYLerp + (1.0f - camOffsetYLerp) * m_CameraOffset.y;

        finalPosition.x += m_CameraOffset.x;
        finalPosition.y += m_CameraOffset.y;

        float invHeightOffset = m_HeightOffsetOppositeScale;
        if(GameController.SharedController.PlayerHorse != null)
        {
             // Picks the ocean scale from the horse's last valid surface rather than its current
             // one, so the choice holds while airborne.
             invHeightOffset = GameController.SharedController.PlayerHorse.LastValidSurfaceState == Horse.SurfaceState.Ocean ? m_HeightOffsetOppositeScaleOcean : m_HeightOffsetOppositeScale;
        }

        m_FilteredHeightOffsetOppositeScale = m_FilteredHeightOffsetOppositeScale * (1.0f - heightOffsetUpdateFactor) + invHeightOffset * heightOffsetUpdateFactor;

        // Higher players pull the camera down: with an offset of 40, scale 1 and height factor
        // 0.5, the camera drops 20 units.
        finalPosition.y -= m_MaxHeightOffset * m_FilteredHeightOffsetOppositeScale * m_HeightFactor;
        finalPosition.z = m_ZPos;

        if(!introSequence)
        {
            // Size is 25 divided by the zoom, so zoom 0.5 with scale 1 shows a half-height of 50;
            // the debug zoom adds to the filtered zoom.
            m_MainCamera.orthographicSize = (25.0f / (m_CameraZoom + m_DebugZoom)) * m_GlobalCameraScale;
        }
        else
        {
            m_MainCamera.orthographicSize = m_IntroCameraSequence.OrthographicSize;
        }

        if(m_AutoScroll)
        {
            // Auto scroll moves the debug offset, so it only shows while the debug camera is
            // active.
            m_DebugCameraOffset.x += m_AutoScrollSpeed * Time.deltaTime;
        }

        if(m_DebugCameraActive)
        {
            finalPosition += m_DebugCameraOffset;
        }
        else
        {
            // Outside debug mode the offset and zoom are cleared every frame.
            m_DebugCameraOffset = Vector2.zero;
            m_DebugZoom = 0.0f;
        }

        camOrthoHeight = 2.0f * m_MainCamera.orthographicSize;
        // Same bottom-edge clamp as the death camera, using this frame's size.
        finalPosition.y = Mathf.Max(finalPosition.y, m_MinimumCameraHeight + (camOrthoHeight * 0.5f));

        if(introSequence)
        {
            // Applied after the clamp, so intro positions are not limited by the minimum height.
            finalPosition = m_IntroCameraSequence.Position;
        }

        // Stored before the shake so that the game-over hold does not freeze a shaken position.
        m_PreviousTargetPosition = finalPosition;
        finalPosition += UpdateShake();

        // Input history for next frame's pinch and drag deltas.
        m_WasDoubleTouchActive = isDoubleTouchInput;
        m_MousePositionLastFrame = mouseInput;
        m_WasMouseDownLastFrame = Input.GetMouseButton(0);

        m_Transform.position = finalPosition;

        if (OnCameraUpdate != null)
        {
            OnCameraUpdate();
        }
    }

    /// <summary>
    /// Stops a running shake at once; UpdateShake's blur-off step only runs while the timer is
    /// positive, so any Blur mode it set is left as it is.
    /// </summary>
    public void ResetShake()
    {
        m_ShakeTimer = 0.0f;
        m_ShakeScale = 0.0f;
    }

    /// <summary>
    /// Returns this frame's shake offset and, when m_BlurOnShake is set, updates the post-process
    /// renderer to match the shake cause; each camera mode calls it at most once per frame.
    /// </summary>
    private Vector3 UpdateShake()
    {
        Vector3 shakeOffset = Vector3.zero;
        if (m_ShakeTimer > 0.0f)
        {
            // Uses unscaled time, so shakes run out even when the time scale is lowered.
            m_ShakeTimer -= Time.unscaledDeltaTime;
            // Linear decay: strength 1, duration 0.5 and 0.25 seconds elapsed give a fraction of
            // 0.5, so each axis offset lies within ±0.5.
            float timeFraction = m_ShakeTimer / m_MaxShake;
            shakeOffset.x = m_ShakeScale * timeFraction * UnityEngine.Random.Range(-1.0f, 1.0f);
            shakeOffset.y = m_ShakeScale * timeFraction * UnityEngine.Random.Range(-1.0f, 1.0f);

            if (m_BlurOnShake)
            {
                // Blur only changes when there is no horse or its engine is on; a shake then
                // switches an idle renderer to Blur unless the cause is Rocket or its scalar is 0.
                if (GameController.SharedController.PlayerHorse == null || GameController.SharedController.PlayerHorse.m_IsEngineOn)
                {
                    //Blur
                    if (GameController.SharedController.m_PostProcessRenderer.m_RenderMode == PostProcessRenderer.RenderMode.Off && m_ScreenShakeCause != ScreenShakeCause.Rocket && m_ScreenshakeScalars[(int)m_ScreenShakeCause] > 0.0f)
                    {
                        GameController.SharedController.m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Blur, false);
                    }

                    // Motion blur without the rocket power-up decays toward 0 at
                    // 30·m_MotionBlurScale per second on each axis, and the renderer turns off
                    // when both axes reach 0; with the rocket it points along the horse's velocity
                    // at length 30.
                    if (GameController.SharedController.m_PostProcessRenderer.m_RenderMode == PostProcessRenderer.RenderMode.MotionBlur)
                    {
                        if (GameController.SharedController.PlayerHorse == null || GameController.SharedController.PlayerHorse.PowerUpState != ChestScript.PowerupType.Rocket)
                        {
                            if (GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX < 0.0f)
                            {
                                GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX = Mathf.Min(0.0f, GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX + (30.0f * m_MotionBlurScale) * Time.deltaTime);
                            }
                            else
                            {
                                GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX = Mathf.Max(0.0f, GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX - (30.0f * m_MotionBlurScale) * Time.deltaTime);
                            }

                            if (GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY < 0.0f)
                            {
                                GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY = Mathf.Min(0.0f, GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY + (30.0f * m_MotionBlurScale) * Time.deltaTime);
                            }
                            else
                            {
                                GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY = Mathf.Max(0.0f, GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY - (30.0f * m_MotionBlurScale) * Time.deltaTime);
                            }

                            if (GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX == 0 && GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY == 0)
                            {
                                GameController.SharedController.m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Off, false);
                            }
                        }
                        else
                        {
                            Vector2 vel = GameController.SharedController.PlayerHorse.CurrentVelocity.normalized;
                            GameController.SharedController.m_PostProcessRenderer.m_MotionBlurX = vel.x * 30.0f;
                            GameController.SharedController.m_PostProcessRenderer.m_MotionBlurY = vel.y * 30.0f;
                        }
                    }

                    // For 0.4 seconds after a non-Collision shake, explosions and deaths set BlurX
                    // from the remaining shake fraction; otherwise BlurX shrinks by 10% per frame.
                    if (Time.time - m_LastMajorCollisionTime < 0.4f)
                    {
                        switch (m_ScreenShakeCause)
                        {
                            case ScreenShakeCause.Collision:
                                {
                                    GameController.SharedController.m_PostProcessRenderer.m_BlurX *= 0.9f;
                                    break;
                                }
                            case ScreenShakeCause.Explosion:
                                {
                                    // Example: a fraction of 0.5 and a blur scalar of 1 give BlurX
                                    // 10 for an explosion and 15 for a death.
                                    GameController.SharedController.m_PostProcessRenderer.m_BlurX = timeFraction * 20.0f * m_BlurScalars[(int)m_ScreenShakeCause];
                                    break;
                                }
                            case ScreenShakeCause.Death:
                                {
                                    GameController.SharedController.m_PostProcessRenderer.m_BlurX = timeFraction * 30.0f * m_BlurScalars[(int)m_ScreenShakeCause];
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else
                    {
                        GameController.SharedController.m_PostProcessRenderer.m_BlurX *= 0.9f;
                    }
                }
            }

            // Runs on the frame the timer crosses zero, turning the shake blur off and clearing
            // it.
            if (m_BlurOnShake && m_ShakeTimer <= 0.0f && GameController.SharedController.m_PostProcessRenderer.m_RenderMode == PostProcessRenderer.RenderMode.Blur)
            {
                GameController.SharedController.m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Off, false);
                GameController.SharedController.m_PostProcessRenderer.m_BlurX = 0.0f;
                GameController.SharedController.m_PostProcessRenderer.m_BlurY = 0.0f;
            }
        }

        return shakeOffset;
    }

}
