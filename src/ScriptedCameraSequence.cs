/*
 * Plays an authored list of camera stops in order; each stop moves the position and zoom from
 * where the previous stop ended toward a target over a transition time, then holds until its state
 * time has passed. Update advances a per-stop timer, fires named events through a static delegate
 * as the timer crosses their times, and moves to the next stop either automatically or on a tap
 * during the intro. GameCamera reads Position and OrthographicSize while the game is in intro
 * states. Wrapping past the last stop announces "reset" and, unless looping, ends the intro and
 * deactivates the object.
 */
using UnityEngine;

public class ScriptedCameraSequence : MonoBehaviour
{
    public delegate void ScriptedCameraSequenceEvent(string cameraEvent);

    /// <summary>
    /// m_TimeFraction is compared with the stop's elapsed seconds, not with a fraction of its
    /// duration.
    /// </summary>
    [System.Serializable]
    public struct SequenceEvent
    {
        public string m_EventName;
        public float m_TimeFraction;
    }

    /// <summary>
    /// Slows panning near a transform's x: the full m_MaxSlowdown applies at the point and fades to
    /// none at m_Radius.
    /// </summary>
    [System.Serializable]
    public struct SlowdownPoint
    {
        public Transform m_Position;
        public float m_Radius;
        public float m_MaxSlowdown;
    }

    /// <summary>
    /// One stop; m_StateTime and m_TransitionTime are seconds from the stop's start, and the pan
    /// fields apply only when m_UsePanSpeed is set.
    /// </summary>
    [System.Serializable]
    public struct CameraPostion
    {
        public Transform m_TargetTransform;
        public TransitionType m_TransitionType;
        public float m_TargetZoom;
        public float m_StateTime;
        public float m_TransitionTime;
        public float m_PanSpeed;
        public float m_PanAccelerateTime;
        public bool m_TapToAdvance; 
        public bool m_Skippable;
        public bool m_LockBaseHeight;
        public bool m_UsePanSpeed;
        public Transform m_TrackObject;

        public SequenceEvent[] m_SequenceEvents;
        public SlowdownPoint[] m_SlowdownPoints;
    }

    public CameraPostion[] m_CameraPositions;
    public bool m_LoopSequence = false;

    public static ScriptedCameraSequenceEvent OnScriptedCameraSequenceEvent;

    private Transform m_Transform;
    /// <summary>
    /// Start point of the current stop's transition, copied from the transform on each advance.
    /// </summary>
    private Vector3 m_PreviousCameraPosition;
    private float m_CameraZoom = 1.0f;
    private float m_PreviousCameraZoom;
    private float m_OrthographicSize;
    /// <summary>
    /// Bottom edge of the view when the current stop began; used when m_LockBaseHeight is set.
    /// </summary>
    private float m_PreviousBaseHeight;
    /// <summary>
    /// Seconds since the current stop began.
    /// </summary>
    private float m_Timer;
    private float m_DefaultZValue;

    private int m_CurrentCameraPosition;

    public float OrthographicSize { get{return m_OrthographicSize; } }
    public Vector3 Position { get{return m_Transform.position; } }

    public float CameraZoom { get{return m_CameraZoom; } }

    public int CurrentCameraPosition { get{return m_CurrentCameraPosition; } }

    /// <summary>
    /// Sets the transition source to stop 0's target so the first stop does not travel, and
    /// subscribes to game state changes.
    /// </summary>
    void Awake()
    {
        m_Transform = transform;
        m_DefaultZValue = m_Transform.position.z;
        m_OrthographicSize = 2.5f;

        if(m_CameraPositions.Length > 0)
        {
            m_PreviousCameraPosition = m_CameraPositions[0].m_TargetTransform.position;
            m_PreviousCameraPosition.z = m_DefaultZValue;
            m_PreviousCameraZoom = m_CameraPositions[0].m_TargetZoom;
        }

        GameController.SharedController.OnGameStateChanged += OnGameStateChanged;
    }

    void Update()
    {
        // Kept so UpdateSequenceEvents can tell which event times were crossed this frame.
        float prevTimer = m_Timer;
        m_Timer += Time.deltaTime;

        CameraPostion currentCameraPosition = m_CameraPositions[m_CurrentCameraPosition];

        UpdateSequenceEvents(prevTimer, m_Timer, ref currentCameraPosition);

        // Linear 0..1 progress; Linear and any type not listed leave it unchanged.
        float lerp = Mathf.Clamp01(m_Timer / currentCameraPosition.m_TransitionTime);

        switch(currentCameraPosition.m_TransitionType)
        {
            case TransitionType.Ease:
                lerp = MathHelpers.EaseValueInOut(lerp, 1.0f);
                break;

            case TransitionType.EaseOut:
                lerp = MathHelpers.EaseValueOut(lerp, 1.0f);
                break;

            case TransitionType.Bounce:
                lerp = MathHelpers.BounceTime(lerp);
                break;

            default:
                break;
        }

        m_CameraZoom = Mathf.Lerp(m_PreviousCameraZoom, currentCameraPosition.m_TargetZoom, lerp);
        // Example: a zoom of 1 gives a size of 2.5, matching the Awake default.
        m_OrthographicSize = (25.0f / m_CameraZoom) * 0.1f;

        Vector3 newCameraPosition = m_PreviousCameraPosition;

        // Pan mode moves only x, starting from the transform's current x, and leaves y at the
        // transition source's value.
        if(currentCameraPosition.m_UsePanSpeed)
        {
            Vector3 currentCamPosition = m_Transform.position;

            float accelLerp = Mathf.Clamp01(m_Timer / currentCameraPosition.m_PanAccelerateTime);
            float globalSlowDown = 0.0f;

            for(int i = 0; i < currentCameraPosition.m_SlowdownPoints.Length; i++)
            {
                SlowdownPoint slowdownPoint = currentCameraPosition.m_SlowdownPoints[i];

                // Example: radius 10, a point 5 units away and a max slowdown of 0.8 give factor
                // 0.5, slowdown 0.4 and 60% speed; the strongest point wins.
                float slowdownFactor = Mathf.Clamp01(1.0f - Mathf.Abs(currentCamPosition.x - slowdownPoint.m_Position.position.x) / slowdownPoint.m_Radius );
                globalSlowDown = Mathf.Max(globalSlowDown, slowdownPoint.m_MaxSlowdown * slowdownFactor);
            }

            if(globalSlowDown > 0.0f)
            {
                accelLerp *= (1.0f - globalSlowDown);
            }

            // Never passes the target's x.
            newCameraPosition.x = Mathf.Min(currentCamPosition.x + currentCameraPosition.m_PanSpeed * accelLerp * Time.deltaTime, m_CameraPositions[m_CurrentCameraPosition].m_TargetTransform.position.x);

        }
        else
        {
            newCameraPosition = Vector3.Lerp(m_PreviousCameraPosition, m_CameraPositions[m_CurrentCameraPosition].m_TargetTransform.position, lerp);
        }

        newCameraPosition.z = m_DefaultZValue;

        if(currentCameraPosition.m_LockBaseHeight)
        {
            // Keeps the view's bottom edge at the height recorded when the stop began, so zoom
            // changes grow or shrink the view from the top.
            newCameraPosition.y = m_PreviousBaseHeight + m_OrthographicSize;
        }

        if(currentCameraPosition.m_TrackObject != null)
        {
            // The camera is never left of the tracked object.
            newCameraPosition.x = Mathf.Max(newCameraPosition.x, currentCameraPosition.m_TrackObject.position.x);
        }


        m_Transform.position = newCameraPosition;

        // Skipping only fades the intro audio and announces "introskip"; it does not advance stops
        // itself.
        if(currentCameraPosition.m_Skippable && Input.GetMouseButtonDown(0) && GameController.CurrentGameState == GameController.GameState.Intro)
        {
            SFXManager.SharedManager.FadeOutIntro();
            if (OnScriptedCameraSequenceEvent != null)
            {
                OnScriptedCameraSequenceEvent("introskip");
            }
        }

        // After the hold time, advance at once, or for tap-to-advance stops only on a click during
        // the intro.
        if(m_Timer > m_CameraPositions[m_CurrentCameraPosition].m_StateTime)
        {
            if(!currentCameraPosition.m_TapToAdvance || (Input.GetMouseButtonDown(0) && GameController.CurrentGameState == GameController.GameState.Intro))
            {
                if(Input.GetMouseButtonDown(0) && currentCameraPosition.m_TapToAdvance && GameController.CurrentGameState == GameController.GameState.Intro)
                {
                    SFXManager.SharedManager.PlayIntroStreamSound();
                }
                MoveToNextCameraPosition();
            }
        }
    }

    /// <summary>
    /// Fires each event once per stop visit as the timer crosses its time: a time of 0 fires on the
    /// first update after the stop begins, and other times fire when oldTime &lt; t ≤ currentTime.
    /// Example: t = 1.0 fires on a frame going from 0.98 to 1.01.
    /// </summary>
    private void UpdateSequenceEvents(float oldTime, float currentTime, ref CameraPostion cameraPosition)
    {
        if(OnScriptedCameraSequenceEvent != null && cameraPosition.m_SequenceEvents != null && cameraPosition.m_SequenceEvents.Length > 0)
        {
            for(int i = 0; i < cameraPosition.m_SequenceEvents.Length; i++)
            {
                float eventTimeFraction = cameraPosition.m_SequenceEvents[i].m_TimeFraction;
                if(eventTimeFraction == 0.0f && oldTime <= (eventTimeFraction) && currentTime > (eventTimeFraction) || eventTimeFraction > 0.0f && oldTime < eventTimeFraction && currentTime >= (eventTimeFraction))
                {
                    OnScriptedCameraSequenceEvent(cameraPosition.m_SequenceEvents[i].m_EventName);
                }
            }
        }
    }

    /// <summary>
    /// Makes the current transform, zoom and bottom edge the start of the next stop's transition,
    /// and restarts the timer.
    /// </summary>
    private void MoveToNextCameraPosition()
    {
        m_CurrentCameraPosition++;
        m_PreviousCameraPosition = m_Transform.position;
        m_PreviousCameraZoom = m_CameraZoom;
        m_PreviousBaseHeight = m_PreviousCameraPosition.y - m_OrthographicSize;
        m_Timer = 0.0f;

        if(m_CurrentCameraPosition >= m_CameraPositions.Length)
        {
            m_CurrentCameraPosition = 0;
            // The reset, parallax, achievement and deactivation steps all sit inside this
            // subscriber check.
            if (OnScriptedCameraSequenceEvent != null)
            {
                OnScriptedCameraSequenceEvent("reset");
                GameController.SharedController.RandomizeParallaxObjects();

                if(!m_LoopSequence)
                {
                    GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.WatchIntro, 100.0f);
                    OnScriptedCameraSequenceEvent("introend");
                    base.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Entering character select or tutorial ends the sequence early, announcing "reset" first.
    /// </summary>
    private void OnGameStateChanged()
    {
        if(GameController.CurrentGameState == GameController.GameState.CharacterSelect || GameController.CurrentGameState == GameController.GameState.Tutorial)
        {
            if (OnScriptedCameraSequenceEvent != null)
            {
                OnScriptedCameraSequenceEvent("reset");
            }
            base.gameObject.SetActive(false);
        }
    }

    public enum TransitionType
    {
        Ease,
        EaseOut,
        Bounce,
        Linear
    }
}
