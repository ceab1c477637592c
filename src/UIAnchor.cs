/*
 * Places a UI object against a corner, an edge centre or a percentage point of the orthographic
 * camera tagged "UICamera". It slides the object between that spot and the spot shifted by
 * m_InactiveStateOffset. GameStateChange decides from the game state and the enabled filter flags
 * whether the object is active, then restarts the UpdateOffset coroutine, which calls
 * DoOneTimeUpdate every frame until the transition ends. m_GameStateFraction carries the
 * transition: 0 is fully placed and 1 is fully shifted, and GetTransitionOffset advances it by the
 * transition time and maps it through the chosen curve.
 */
using UnityEngine;
using System.Collections;

public class UIAnchor : MonoBehaviour 
{
	public enum AlignmentType
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Percentage,
		BottomCenter,
		TopCenter,
	}
	
	public enum TransitionType
	{
		Bounce,
		Ease,
		Linear,
		
		Max
	}
	
	public AlignmentType m_AlignmentType;
	public Vector2 m_Offset;
	public bool m_GameStateSpecific;
	public bool m_PauseSpecific;
	public bool m_DeadSpecific;
	public bool m_PauseAntiSpecific;
	public bool m_UnlockedHorseSpecific;
	public bool m_MessageBoxSpecific;
	public bool m_ForceInactive;
	public GameController.GameState m_ValidGameState;
	public TransitionType m_TransitionType;
	/// <summary>
	/// Max here means no separate exit curve, so m_TransitionType is used both ways.
	/// </summary>
	public TransitionType m_TransitionTypeOut = TransitionType.Max;
	public Vector3 m_InactiveStateOffset;
	public float m_TransitionTime = 1.0f;
	/// <summary>
	/// A negative value means the entry time is used for the exit as well.
	/// </summary>
	public float m_TransitionTimeOut = -1.0f;
	public float m_DelayTime = 0.0f;
	public bool m_CentreBasedOnChildBounds;
	public bool m_ValidWhenDead = true;
	public bool m_UseAlternative43Position = false;
	public Vector2 m_Alternative43Position;
	public float m_Alternative43Scale = 1.0f;
	
	private Camera m_UICamera;
	private Transform m_UICameraTransform;
	private Transform m_Transform;
	private float m_ZDepth;
	private float m_GameStateFraction;
	private float m_CurrentDelay;
	private float m_BoundsCentreXOffset;
	private bool m_RequireUpdate;
	private bool m_IsActive;
	private bool m_FirstUpdate = true;
	private void Awake ()
	{
		m_Transform = GetComponent<Transform>();

		// Aspects up to 3:2 take the alternative offset and scale; e.g. 4:3 is 1.33 and qualifies,
		// while 16:9 is 1.78 and does not.
		float screenAspect = (float)Screen.width / (float)Screen.height;
		if (screenAspect <= 3.0f/2.0f)
		{
			if (m_UseAlternative43Position)
			{
				m_Offset = m_Alternative43Position;
			}
			m_Transform.localScale *= m_Alternative43Scale;
		}

		m_UICamera = GameObject.FindGameObjectWithTag ("UICamera").GetComponent<Camera>();
		m_UICameraTransform = m_UICamera.GetComponent<Transform>();
		// The starting z is used as the base depth for every reposition.
		m_ZDepth = m_Transform.position.z;
		m_GameStateFraction = 1.0f;
		m_CurrentDelay = m_DelayTime;
		GameController.SharedController.OnGameStateChanged += new GameController.GameControllerFunction(GameStateChange);
		if (m_UnlockedHorseSpecific)
		{
			GameController.SharedController.OnHorseReloaded += new GameController.GameControllerFunction(GameStateChange );
		}
		// Places the object once at start; m_FirstUpdate makes this start the coroutine even when
		// the object begins inactive, so it lands at its shifted spot.
		GameStateChange();
	}

	private void OnDestroy ()
	{
		GameController.SharedController.OnGameStateChanged -= new GameController.GameControllerFunction(GameStateChange);
		if (m_UnlockedHorseSpecific)
		{
			GameController.SharedController.OnHorseReloaded -= new GameController.GameControllerFunction(GameStateChange);
		}
	}

	private void OnDisable ()
	{
		// Resetting to fully shifted means a re-enabled anchor slides in from its inactive spot.
		m_GameStateFraction = 1.0f;
		m_CurrentDelay = m_DelayTime;
	}

	private void OrientationChange ()
	{
		if (m_IsActive)
		{
			DoOneTimeUpdate ();
		}
	}

	public void GameStateChange ()
	{
		if (gameObject.activeInHierarchy)
		{
			bool oldActive = m_IsActive;
			// A valid state of Max matches every game state; the checks below can only narrow the
			// result.
			m_IsActive = (GameController.CurrentGameState == m_ValidGameState) || (m_ValidGameState == GameController.GameState.Max);
			if (m_ForceInactive)
			{
				m_IsActive = false;
			}
			if (!m_ValidWhenDead)
			{
				//special case where we want it to behave differently based on the game state
				Horse playerHorse = GameController.SharedController.PlayerHorse;
				if (playerHorse)
				{
					if (playerHorse.CurrentControlState == Horse.ControlState.Dead || playerHorse.m_HasFinishedGame)
					{
						m_IsActive = false;
					}
				}
			}
			if (m_PauseSpecific)
			{
				m_IsActive &= GameController.IsPaused;
			}
			if (m_DeadSpecific)
			{
				m_IsActive &= GameController.SharedController.PlayerHorse && GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead;
			}
			if (m_PauseAntiSpecific)
			{
				m_IsActive &= !GameController.IsPaused;
			}
			if (m_UnlockedHorseSpecific)
			{
				m_IsActive &= GameController.SharedController.IsCurrentHorseUnlocked ();
			}
			if (m_MessageBoxSpecific)
			{
				m_IsActive &= GameController.IsDisplayingMessageBox;
			}
			// Anchors that were inactive and stay inactive are left alone; otherwise any running
			// transition is stopped and a new one starts from the current fraction.
			if (m_IsActive || oldActive || m_FirstUpdate)
			{
				StopAllCoroutines ();
				StartCoroutine (UpdateOffset ());
				m_FirstUpdate = false;
			}
		}
	}

	private Vector3 GetTransitionOffset ()
	{
		Vector3 stateOffset = Vector3.zero;
		if (m_IsActive && m_CurrentDelay > 0.0f)
		{
			// While active, the entry delay is counted down first and the fraction does not move;
			// time is taken from fixedDeltaTime on every call.
			m_CurrentDelay -= Time.fixedDeltaTime;
		}
		else
		{
			float transitionTime = m_IsActive ? m_TransitionTime : ((m_TransitionTimeOut >= 0.0f) ? m_TransitionTimeOut : m_TransitionTime);
			if (m_UnlockedHorseSpecific && !m_IsActive && m_AlignmentType == AlignmentType.BottomRight)
			{
				transitionTime *= 0.5f;
			}
			// Each call moves the fraction by fixedDeltaTime / transitionTime, down when active
			// and up when not; e.g. 0.02 with a 1 s transition takes 50 calls.
			m_GameStateFraction += (Time.fixedDeltaTime / transitionTime) * (m_IsActive ? -1.0f : 1.0f);
			if (!m_IsActive)
			{
				m_CurrentDelay = m_DelayTime;
			}
		}

		// In character select, inactive anchors that are not unlock-specific jump straight to
		// shifted, and active ones coming from the shop, options or trophies screens jump straight
		// into place.
		if (GameController.CurrentGameState == GameController.GameState.CharacterSelect && !m_IsActive && !m_UnlockedHorseSpecific)
		{
			m_GameStateFraction = 1.0f;
		}

		if (m_IsActive && GameController.CurrentGameState == GameController.GameState.CharacterSelect)
		{
			if (GameController.PrevGameState == GameController.GameState.Shop ||
				GameController.PrevGameState == GameController.GameState.Options ||
				GameController.PrevGameState == GameController.GameState.Trophies)
			{
				m_GameStateFraction = 0.0f;
			}
		}

		m_GameStateFraction = Mathf.Clamp01 (m_GameStateFraction);

		TransitionType transitionType = m_TransitionType;
		if (!m_IsActive && m_TransitionTypeOut != TransitionType.Max)
		{
			transitionType = m_TransitionTypeOut;
		}
		// Linear example: an inactive offset of (0, −10, 0) at fraction 0.25 gives (0, −2.5, 0);
		// the other curves reshape the same fraction.
		switch (transitionType)
		{
		case TransitionType.Bounce:
			stateOffset += m_InactiveStateOffset * (1.0f - MathHelpers.BounceTime (1.0f - m_GameStateFraction));
			break;
		case TransitionType.Ease:
			stateOffset += m_InactiveStateOffset * (MathHelpers.EaseValueInOut (m_GameStateFraction, 1.0f));
			break;
		case TransitionType.Linear:
			stateOffset += m_InactiveStateOffset * m_GameStateFraction;
			break;
		}
		return stateOffset;
	}

	private void DoOneTimeUpdate ()
	{
		if (m_UICamera != null)
		{
			Vector3 newPos = Vector3.zero;
			// Visible height is twice orthographicSize and width is height × aspect; size 5 at
			// aspect 1.5 gives 10 by 15.
			float vertExtent = 2.0f * m_UICamera.orthographicSize;
			float horizExtent = vertExtent * m_UICamera.aspect;
			if (m_AlignmentType == AlignmentType.Percentage)
			{
				Vector3 desPos = m_UICameraTransform.position - new Vector3 (horizExtent * 0.5f, vertExtent * 0.5f, 0.0f);
				desPos.z = m_ZDepth;
				// Percentage offsets are measured from the bottom-left corner, so (50, 50) lands
				// on the view centre.
				desPos += new Vector3 (horizExtent * (m_Offset.x * 0.01f), vertExtent * (m_Offset.y*0.01f), 0.0f);
				newPos = desPos + GetTransitionOffset ();
			}
			else
			{
				Vector3 offset = new Vector3 (m_Offset.x, m_Offset.y, 0.0f);
				Vector3 desPos = m_UICameraTransform.position;
				desPos.z = m_ZDepth;
				switch (m_AlignmentType)
				{
				case AlignmentType.TopLeft:
					// For the four corners the signs are flipped so that positive offsets point
					// inward from that corner.
					offset.y *= -1.0f;
					desPos += new Vector3 (-horizExtent * 0.5f, vertExtent * 0.5f, 0.0f);
					break;
				case AlignmentType.TopRight:
					offset *= -1.0f;
					desPos += new Vector3 (horizExtent * 0.5f, vertExtent * 0.5f, 0.0f);
					break;
				case AlignmentType.BottomLeft:
					desPos += new Vector3 (-horizExtent * 0.5f, -vertExtent * 0.5f, 0.0f);
					break;
				case AlignmentType.BottomRight:
					offset.x *= -1.0f;
					desPos += new Vector3 (horizExtent * 0.5f, -vertExtent * 0.5f, 0.0f);
					break;
				case AlignmentType.BottomCenter:
					desPos = m_UICameraTransform.position - new Vector3 (horizExtent * 0.5f, vertExtent * 0.5f, 0.0f);
					desPos.z = m_ZDepth;
					// Starts from the bottom-left corner and adds half the width, giving the
					// bottom edge centre.
					desPos += new Vector3 (horizExtent * 0.5f, 0.0f, 0.0f);
					offset.x *= -1.0f;
					break;
				case AlignmentType.TopCenter:
					desPos = m_UICameraTransform.position - new Vector3 (horizExtent * 0.5f, -vertExtent * 0.5f, 0.0f);
					desPos.z = m_ZDepth;
					desPos += new Vector3 (horizExtent * 0.5f, 0.0f, 0.0f);
					offset.x *= -1.0f;
					break;
				default:
					break;
				}
				desPos += offset;
				newPos = desPos + GetTransitionOffset ();
			}
			// m_BoundsCentreXOffset shifts the object so that its combined renderer bounds, not
			// its pivot, sit on the anchor.
			newPos.x += m_BoundsCentreXOffset;
			if (Vector3.SqrMagnitude (m_Transform.position - newPos) > 0.0f)
			{
				m_Transform.position = newPos;
			}
		}
	}

	private IEnumerator UpdateOffset ()
	{
		if (m_IsActive && m_CentreBasedOnChildBounds)
		{
			if (renderer != null)
			{
				// Only the object's own renderer and its direct children's renderers are merged;
				// deeper descendants are not visited.
				Bounds meshBounds = renderer.bounds;
				int loop = 0;
				while (loop < m_Transform.childCount)
				{
					Renderer childRenderer = m_Transform.GetChild (loop).renderer;
					if(childRenderer != null)
					{
						meshBounds.Encapsulate (m_Transform.GetChild (loop).renderer.bounds);
					}
					loop++;
				}
				// A pivot at x 2 with a bounds centre at 3 gives −1, moving the object left by 1;
				// while inactive the previous value is kept.
				m_BoundsCentreXOffset = m_Transform.position.x - meshBounds.center.x;
			}
			else
			{
				m_BoundsCentreXOffset = 0.0f;
			}
		}
		// Runs at least one update; while active it continues until fully placed, and while
		// inactive until fully shifted.
		do
		{
			do
			{
				DoOneTimeUpdate ();
				yield return null;
			} while (m_IsActive && m_GameStateFraction > 0.0f);
		} while (!m_IsActive && m_GameStateFraction < 1.0f);
	}
}
