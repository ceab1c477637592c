/*
 * Drifts a trail object leftward past the main camera with a sine bob, moves it back to the right
 * once it has left the view, and during the intro now and then flies it through a loop. Awake
 * caches components, then picks a start position and random speeds. Update moves m_BasePosition
 * each frame and adds m_LoopVector, which the TriggerLoop coroutine animates. ResetTrail clears
 * m_UpdateEnabled while it moves the trail and re-randomizes it. Width, visibility and start
 * position depend on GameController's state and the intro camera position.
 */
using UnityEngine;
using System.Collections;

public class WindTrail : MonoBehaviour 
{
  private Transform m_Transform;
  private float m_Time;
  public float m_OscillationSpeedMin = 1.0f;
  public float m_OscillationSpeedMax = 1.0f;
  public float m_OscillationSizeMin = 1.0f;
  public float m_OscillationSizeMax = 1.0f;
  public float m_HorizontalSpeedMin = 1.0f;
  public float m_HorizontalSpeedMax = 1.0f;
  public float m_LoopSizeMin = 1.0f;
  public float m_LoopSizeMax = 1.0f;
  public float m_LoopIntervalMin = 1.0f;
  public float m_LoopIntervalMax = 1.0f;
  public bool m_TriggerLoop = false;
  public float m_LengthMin = 1.0f;
  public float m_LengthMax = 1.0f;
  public float m_DefaultWidth = 0.25f;

  private float m_LoopSize = 5.0f;
  private float m_OscillationSpeed = 1.0f;
  private float m_OscillationSize = 1.0f;
  private float m_HorizontalSpeed;
  private float m_YCoord;

  private float m_LoopTimer;
  private Vector3 m_LoopVector;
  private Vector3 m_BasePosition;
  private Camera m_MainCamera;
  private Transform m_MainCameraTransform;
  private Renderer m_Renderer;
  private TrailRenderer m_TrailRenderer;

  /// <summary>
  /// Cleared by ResetTrail so Update neither moves the trail nor starts another reset while it is
  /// being moved.
  /// </summary>
  private bool m_UpdateEnabled = true;

  void Awake ()
  {
    m_MainCamera = Camera.main;
    m_MainCameraTransform = m_MainCamera.transform;
    m_Renderer = renderer;
    renderer.sortingLayerID = 0;
    m_Transform = transform;
    m_TrailRenderer = GetComponent<TrailRenderer>();
    ResetPosition();
    Randomize();
    m_LoopTimer = Random.Range(m_LoopIntervalMin, m_LoopIntervalMax);
  }

  void Update () 
  {
    if(m_UpdateEnabled)
    {
      // View height is twice the orthographic size but at least 10, e.g. size 3 gives 10; with
      // aspect 1.6 the width is 16.
      float _ScreenHeight = 2.0f * Mathf.Max(5, m_MainCamera.orthographicSize);
      float _ScreenWidth = _ScreenHeight * m_MainCamera.aspect;
      // The phase advances by the oscillation speed, so setting that speed to zero freezes the
      // bob.
      m_Time += Time.deltaTime * m_OscillationSpeed;
      m_BasePosition.x -= m_HorizontalSpeed * Time.deltaTime;
      m_BasePosition.y = m_YCoord + (Mathf.Sin(m_Time) * m_OscillationSize);
      m_Transform.localPosition = m_BasePosition + m_LoopVector;
      // Resets once the base is past the left edge by the trail's length in distance, so the whole
      // trail is off screen; e.g. camera x 0, width 16, speed 2 and trail time 1.5 give a
      // threshold of -11.
      if(m_BasePosition.x < m_MainCameraTransform.position.x - ((_ScreenWidth * 0.5f) + (m_HorizontalSpeed * m_TrailRenderer.time)))
      {
        StartCoroutine("ResetTrail");
      }
      else if(GameController.CurrentGameState != GameController.GameState.Playing)
      {
        // if we're not playing there's a lot of wind, so too much wind will fill the screen
        // so remove the wind sometimes
        if(m_BasePosition.x > m_MainCameraTransform.position.x + _ScreenWidth)
        {
          StartCoroutine("ResetTrail");
        }
      }

      m_LoopTimer -= Time.deltaTime;
      // The timer keeps counting down outside this state, so once it has run out a loop starts as
      // soon as the intro's first camera position is reached.
      if(m_LoopTimer < 0.0f && (GameController.CurrentGameState == GameController.GameState.Intro) && GameController.SharedController.GameCamera.m_IntroCameraSequence.CurrentCameraPosition == 0)
      {
        StartCoroutine("TriggerLoop");
        m_LoopTimer = Random.Range(m_LoopIntervalMin, m_LoopIntervalMax);
      }
    }
  }

  void Randomize()
  {
    m_OscillationSpeed = Random.Range(m_OscillationSpeedMin, m_OscillationSpeedMax);
    m_OscillationSize = Random.Range(m_OscillationSizeMin, m_OscillationSizeMax);
    m_HorizontalSpeed = Random.Range(m_HorizontalSpeedMin, m_HorizontalSpeedMax);
    m_TrailRenderer.time = Random.Range(m_LengthMin, m_LengthMax);
    switch(GameController.CurrentGameState)
    {
      case GameController.GameState.CharacterSelect:
      case GameController.GameState.Tutorial:
        // Only the default case re-enables the renderer; the intro states leave it as it was.
        m_Renderer.enabled = false;
        break;

      case GameController.GameState.Intro:
      case GameController.GameState.LegalScreen:
      case GameController.GameState.LegalScreen2:
        if(GameController.SharedController.GameCamera.m_IntroCameraSequence.CurrentCameraPosition == 0)
        {
          m_TrailRenderer.startWidth = m_DefaultWidth * 0.5f;
          m_TrailRenderer.endWidth = m_DefaultWidth * 0.5f;
        }
        else
        {
          m_TrailRenderer.startWidth = m_DefaultWidth * 0.25f;
          m_TrailRenderer.endWidth = m_DefaultWidth * 0.25f;
        }
        break;

      default:
        m_TrailRenderer.startWidth = m_DefaultWidth * 0.25f;
        m_TrailRenderer.endWidth = m_DefaultWidth * 0.25f;
        m_Renderer.enabled = true;
        break;
    }
  }

  void ResetPosition()
  {
    float _ScreenHeight = 2.0f * Mathf.Max(5, m_MainCamera.orthographicSize);
    float _ScreenWidth = _ScreenHeight * m_MainCamera.aspect;
    // Picks a random height within the view around the camera, but never below 4.
    m_YCoord = m_MainCameraTransform.position.y - (_ScreenHeight * 0.5f) + Random.Range(0, _ScreenHeight);
    m_YCoord = Mathf.Max(4, m_YCoord);
    if(GameController.CurrentGameState == GameController.GameState.Intro && GameController.SharedController.GameCamera.m_IntroCameraSequence.CurrentCameraPosition == 0)
    {
      m_BasePosition.x = m_MainCameraTransform.position.x + (_ScreenWidth * 0.5f);
    }
    else
    {
      // The factor 0.5 + 0.5 + r, with r in 0..1, puts the base 1 to 2 view widths right of the
      // camera, e.g. 16 to 32 for width 16, so the trail enters from off screen.
      m_BasePosition.x = m_MainCameraTransform.position.x + (_ScreenWidth * (0.5f + (0.5f + Random.Range(0.0f, 1.0f))));
    }
  }

  /// <summary>
  /// Trail time 0 drops the old trail before the jump, and Randomize restores a length frames
  /// later, after the transform has moved, so no streak is drawn. Update stays paused meanwhile.
  /// </summary>
  IEnumerator ResetTrail()
  {
    m_UpdateEnabled = false;
    m_TrailRenderer.time = 0.0f;
    yield return new WaitForEndOfFrame();
    ResetPosition();
    // Update is paused, so the new position is applied here directly.
    m_BasePosition.y = m_YCoord + (Mathf.Sin(m_Time) * m_OscillationSize);
    m_Transform.localPosition = m_BasePosition + m_LoopVector;
    yield return new WaitForEndOfFrame();
    Randomize();
    yield return new WaitForEndOfFrame();
    m_UpdateEnabled = true;
  }

  IEnumerator TriggerLoop()
  {
    float _NormalHorizontalSpeed = m_HorizontalSpeed;
    float _NormalVerticalSpeed = m_OscillationSpeed;
    // Horizontal drift drops to 40% and the bob stops; both are restored from the saved values
    // when the loop ends.
    m_HorizontalSpeed *= 0.4f;
    m_OscillationSpeed *= 0.0f;
    float _Angle = 0.0f;
    // Starting at -π/2 makes the offset (0, -L + L), which is zero, so the loop begins without a
    // jump and traces a clockwise circle of radius L resting on the base position.
    float _InitialOffset = -Mathf.PI * 0.5f;
    m_LoopSize = Random.Range(m_LoopSizeMin, m_LoopSizeMax);
    while(_Angle < 2.0f * Mathf.PI)
    {
      // The step is arc length over radius, so the point moves along the circle at the saved
      // horizontal speed, and Min makes the last step end exactly at 2π.
      _Angle = Mathf.Min(_Angle + ((_NormalHorizontalSpeed * Time.deltaTime) / m_LoopSize), 2.0f * Mathf.PI);
      m_LoopVector.x = Mathf.Cos(-_Angle + _InitialOffset) * m_LoopSize;
      m_LoopVector.y = Mathf.Sin(-_Angle + _InitialOffset) * m_LoopSize;
      m_LoopVector.y += m_LoopSize;
      yield return null;
    }
    m_HorizontalSpeed = _NormalHorizontalSpeed;
    m_OscillationSpeed = _NormalVerticalSpeed;
    m_LoopVector = Vector3.zero;
  }
}
