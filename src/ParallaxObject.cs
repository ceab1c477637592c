using UnityEngine;

/// <summary>
/// Background object that follows the camera at a depth-based rate and wraps to the far side when
/// it leaves the screen, picking new height, speed, scale and flip each time.
/// </summary>
public class ParallaxObject : MonoBehaviour {

	// Exposes some controls in the Unity inspector.
	public float m_MinScrollSpeed;
	public float m_MaxScrollSpeed;
	public float m_RandomHeight;
	public bool m_Static;
	public float m_ParallaxScrollSpeed;
	public float m_ParallaxScrollSpeedVariance;
	/// <summary>
	/// Added on both sides of the screen edges, so an object is recycled only once it is this far
	/// beyond the visible width.
	/// </summary>
	public float m_SpawnSpacing;					// How far off screen they need to be till they are reset.
	public float m_RespawnOffset = 0;				// How far off screen they need to be to be reset, use this for backgrounds to ensure no popping.

	public bool m_RandomiseXOnInit;
	public bool m_IsAreaSwitchTrigger;
	public float m_AreaSwitchLoadOffset = 10.0f;		// How far off screen they need to be till the area switches.
	public float m_AreaSwitchTransitionOffset = 10.0f;		// How far off screen they need to be till the transition animation play.
	public bool m_IsSkySwitchTrigger;

	public bool m_RandomFlip;
	public bool m_ApplyScrollToSortingOrder;
	public bool m_DisableOnTransition;
	public float m_RandomScale;

	public Vector3 m_PressStartOffset;
	public Vector3 m_IntroOffset;
	public float m_PressStartScale = 0f;
	public float m_IntroScale = 0f;

	public Vector3 m_MinSpriteBounds;

	public GameController.AreaType[] m_SpecificAreaTypes;
	public GameController.AreaType[] m_InvalidAreaTypes;

	private Vector3 m_CharacterSelectPosition;	// The location of this object when transitioning from Title to Main screen
	private bool m_HasStoredCharacterSelectPosition;

	private bool m_HasTriggeredAreaSwitch;
		
	public bool m_PrecisePositioning;

	public delegate void ParallaxObjectEvent();
	public ParallaxObjectEvent OnPositionReset;
	protected Transform m_Transform;
	protected Vector3 m_PreviousPosition;
	
	private tk2dSprite m_Sprite;
	private Camera m_Camera;
	private Transform m_CameraTransform;
	private Bounds m_SpriteBounds;
	private Vector3 m_PreviousCameraPosition;
	private float m_ScrollSpeed;
	private float m_CurrentParallaxSpeedVariance;
	private float m_StartHeight;
	private float m_StartScale;
	private Renderer m_Renderer;
	private bool m_CalculatedSpriteBounds;
	
	protected bool m_ForceOffscreen;

	/// <summary>
	/// Subscribes to either the randomize event or the game state event, never both, depending on
	/// m_PrecisePositioning; OnDestroy must unsubscribe the same one.
	/// </summary>
	protected virtual void Awake() {
		m_Camera = Camera.main;
		m_CameraTransform = m_Camera.transform;
		m_CurrentParallaxSpeedVariance = 0.0f;
		m_HasStoredCharacterSelectPosition = false;
		m_Renderer = renderer;

		m_Transform = transform;
		m_StartHeight = m_Transform.position.y;
		m_StartScale = m_Transform.localScale.x;
		
		Vector3 position = m_Transform.position;
		CalculateSpriteBounds();
		
		if(m_RandomiseXOnInit) {
			float cameraHeight = 2f * m_Camera.orthographicSize;
			float cameraWidth = cameraHeight * m_Camera.aspect;
			
			// The random range is narrowed by one sprite width on each side, so with a camera
			// width of 20 at x 0, spacing 5 and sprite width 4 the object starts between -11 and
			// 11.
			float leftPosition = m_CameraTransform.position.x - cameraWidth * 0.5f - m_SpawnSpacing + m_SpriteBounds.size.x;
			float rightPosition = m_CameraTransform.position.x + cameraWidth * 0.5f + m_SpawnSpacing - m_SpriteBounds.size.x;
						
			position.x = Random.Range(leftPosition, rightPosition);
		}
		
		position.y = m_StartHeight + Random.Range(-m_RandomHeight, m_RandomHeight);
		m_Transform.position = position;
		m_PreviousPosition = position;
		m_PreviousCameraPosition = m_CameraTransform.position;
		
		// Randomize toggles the GameObject off and on, which is harmless here because this Awake
		// has already run.
		Randomize();
		if(!m_PrecisePositioning) {
			GameController.SharedController.OnRandomizeParallaxObjects += OnGameRandomizeRequest;
		}
		else {
			GameController.SharedController.OnGameStateChanged += OnGameStateChanged;
		}
			
		// Registers with the manager, which drives UpdateParallax each camera update; OnDestroy
		// removes it again.
		ParallaxObjectManager.sm_ParallaxObjects.Add(this);

		GameController.SharedController.OnAreaTypeChanged += OnAreaTypeChanged;
	}
	
	void OnDestroy() {
		if(!m_PrecisePositioning) {
			GameController.SharedController.OnRandomizeParallaxObjects -= OnGameRandomizeRequest;
		}
		else {
			GameController.SharedController.OnGameStateChanged -= OnGameStateChanged;
		}
		GameController.SharedController.OnAreaTypeChanged -= OnAreaTypeChanged;
		
		ParallaxObjectManager.sm_ParallaxObjects.Remove(this);
	}
	
	void OnAreaTypeChanged(int direction) {
		if(direction > 0) {
		}
	}
	
	/// <summary>
	/// Resets the cached camera position as well, so the next update sees no camera delta and the
	/// snap is not undone by a parallax jump.
	/// </summary>
	public void ForcePosition(Vector3 position) {
		m_Transform.position = position;
		m_PreviousPosition = position;
		m_PreviousCameraPosition = m_CameraTransform.position;
		m_HasTriggeredAreaSwitch = false;
	}
	
	private void CalculateSpriteBounds() {
		if(!m_CalculatedSpriteBounds) {
			m_Sprite = GetComponent<tk2dSprite>();
			
			if(m_Sprite == null) {
				MeshFilter meshFilter = GetComponent<MeshFilter>();
				
				if(meshFilter) {
					m_SpriteBounds = meshFilter.sharedMesh.bounds;
				}
				else {
					m_SpriteBounds = new Bounds(transform.position, m_MinSpriteBounds);
				}
			}
			else {
				m_SpriteBounds = m_Sprite.GetBounds();
			}
			
			// Expand grows the size by the amount given, so each axis is raised to exactly its
			// minimum, for example a width of 1 with a minimum of 3 expands by 2.
			if(m_SpriteBounds.size.x < m_MinSpriteBounds.x) {
				m_SpriteBounds.Expand(new Vector3(m_MinSpriteBounds.x - m_SpriteBounds.size.x, 0.0f, 0.0f));
			}
			
			if(m_SpriteBounds.size.y < m_MinSpriteBounds.y) {
				m_SpriteBounds.Expand(new Vector3(0.0f, m_MinSpriteBounds.y - m_SpriteBounds.size.y, 0.0f));
			}
			
			if(m_SpriteBounds.size.z < m_MinSpriteBounds.z) {
				m_SpriteBounds.Expand(new Vector3(0.0f, 0.0f, m_MinSpriteBounds.z - m_SpriteBounds.size.z));
			}
			
			m_CalculatedSpriteBounds = true;
		}
	}
		
	/// <summary>
	/// Called every frame by the ParallaxObjectManager, caches comparison data for speed
	/// </summary>
	public virtual void UpdateParallax(Vector3 cameraPosition, float cameraWidth) {
		// Static objects freeze during these screens but still track the camera, so no stored
		// delta builds up and they do not jump when scrolling resumes.
		if(m_Static && (gameObject.activeSelf == false ||
			(GameController.CurrentGameState == GameController.GameState.LegalScreen ||
			GameController.CurrentGameState == GameController.GameState.LegalScreen2 ||
			GameController.CurrentGameState == GameController.GameState.CharacterSelect ||
			GameController.CurrentGameState == GameController.GameState.Tutorial))) {
			
			m_PreviousCameraPosition = cameraPosition;
			return;
		}
			
		// Works from the stored position, not the transform, because the transform may hold the
		// intro offset or the 100 unit drop applied below.
		Vector3 position = m_PreviousPosition;
		float cameraDeltaXPosition = cameraPosition.x - m_PreviousCameraPosition.x;
		Vector3 spritePosition = position;
		// A factor of 1 keeps the object fixed on screen and 0 keeps it fixed in the world; the
		// variance is picked again on each wrap.
		spritePosition.x += cameraDeltaXPosition * (m_ParallaxScrollSpeed + m_CurrentParallaxSpeedVariance);
		spritePosition.x += m_ScrollSpeed * Time.deltaTime;
			
		if(m_PrecisePositioning) {
			// With zero width both edges meet at the camera centre, so precise objects wrap based
			// on the camera position plus spacing alone.
			cameraWidth = 0.0f;
		}
						
		// Nothing to do if this item didn't move or the camera didn't move.
		if(spritePosition.x != position.x || m_PreviousCameraPosition.x != cameraPosition.x) {
			// Off the left hand size of the screen.
			float leftPosition = cameraPosition.x - cameraWidth * 0.5f - m_SpawnSpacing;
			
			// Off the right hand side of the screen.
			float rightPosition = cameraPosition.x + cameraWidth * 0.5f + m_SpawnSpacing;
			
			if(m_Static) {
				if(m_IsAreaSwitchTrigger && !m_HasTriggeredAreaSwitch) {
					// The trigger line is the bare screen edge without m_SpawnSpacing, and the
					// switch fires only once until ForcePosition clears the flag.
					leftPosition = cameraPosition.x - cameraWidth * 0.5f;
					
					if(spritePosition.x + m_SpriteBounds.size.x * 0.5f < leftPosition + m_AreaSwitchTransitionOffset) {
						GameController.SharedController.m_LevelComponentManager.TriggerTransitionComponent();
						
						m_HasTriggeredAreaSwitch = true;
					}
				}
			}
			else {
				// If we are to the left of the screen, randomize the height and scroll speed and send it to the right of the screen.
				if(spritePosition.x + m_SpriteBounds.size.x < leftPosition) {
					
					float offset = 0f;
					if(m_PrecisePositioning) {
						// Carries the overshoot past the edge, which is negative here, into the
						// new position so that tiled precise objects keep their spacing after
						// wrapping.
						offset = spritePosition.x + m_SpriteBounds.size.x - leftPosition;
					}
					
					// Placed a full sprite width past the right bound, so it reappears off screen
					// and scrolls in.
					spritePosition.x = (cameraPosition.x + cameraWidth * 0.5f) + m_SpriteBounds.size.x + m_SpawnSpacing + offset;
					spritePosition.y = m_StartHeight + Random.Range(-m_RandomHeight, m_RandomHeight);
					
					Randomize();
	
					if(GameController.SharedController.PlayerHorse && GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead && GameController.CurrentGameState == GameController.GameState.Playing) {
						if(m_IsAreaSwitchTrigger) {
						}
						
						if(m_IsSkySwitchTrigger) {
							// Have to switch sky when in the tower, if we are at certain parallax gameobjects
							GameController.SharedController.UpdateSky();
						}
					}
					
					if (OnPositionReset != null) {
						OnPositionReset();
					}
				}
				
				// If we are to the right of the screen, randomize the height and scroll speed and send it to the left of the screen.
				else if(spritePosition.x - m_SpriteBounds.size.x > rightPosition && !m_Static) {
					float offset = 0f;
					if(m_PrecisePositioning) {
						// Mirror of the left case: the overshoot beyond the right bound is applied
						// so the gap between tiles is kept.
						offset = rightPosition - (spritePosition.x - m_SpriteBounds.size.x);
					}
					
					spritePosition.x = (cameraPosition.x - cameraWidth * 0.5f) - m_SpriteBounds.size.x - m_SpawnSpacing - offset;
					spritePosition.y = m_StartHeight + Random.Range(-m_RandomHeight, m_RandomHeight);
	
					Randomize();

						if(GameController.SharedController.PlayerHorse && GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead && GameController.CurrentGameState == GameController.GameState.Playing) {
							if(m_IsAreaSwitchTrigger) {
								GameController.SharedController.MoveToPreviousArea();
							}
							
							if(m_IsSkySwitchTrigger) {
								// Have to switch sky when in the tower, if we are at certain parallax gameobjects
								GameController.SharedController.UpdateSky();
							}
						}
					
					if (OnPositionReset != null) {
						OnPositionReset();
					}
				}
			}
		}
		// Stored before the intro and offscreen adjustments, so those adjustments never build up
		// from frame to frame.
		m_PreviousPosition = spritePosition;
		
		// Hack for force move in
		
		if(m_IntroScale != 0f) {
			if((GameController.CurrentGameState != GameController.GameState.Intro) || 
				((GameController.CurrentGameState == GameController.GameState.Intro) && (GameController.SharedController.GameCamera.m_IntroCameraSequence.CameraZoom > 0.5f) && (m_CameraTransform.position.x > GameController.SharedController.m_SeahorseCove.transform.position.x))) {
				
				if(GameController.SharedController.CurrentAreaType == GameController.AreaType.beach && GameController.CurrentGameState == GameController.GameState.Intro) {
					spritePosition += m_IntroOffset;
					
					Vector3 scaleVec = new Vector3(m_IntroScale, m_IntroScale, 1f);
					if(scaleVec != m_Transform.localScale) {
						m_Transform.localScale = scaleVec;
					}
				}
			}
		}
		else {
			// nothing to do here
		}
		
		// Move stuff off screen if this set of things isn't relevant to the player.
		if(m_ForceOffscreen) {
			// Hidden by moving it down rather than disabling it, so it keeps scrolling and
			// wrapping and shows up again when a later Randomize marks it valid.
			spritePosition.y -= 100f;
		}
		
		m_Transform.position = spritePosition;
		m_PreviousCameraPosition = cameraPosition;
	}
	
	private void OnGameRandomizeRequest() {
		float cameraHeight = 2f * m_Camera.orthographicSize;
		float cameraWidth = cameraHeight * m_Camera.aspect;
		// Starts from the stored position, which holds neither the intro offset nor the drop.
		Vector3 position = m_PreviousPosition;
		position.x = m_Camera.transform.position.x + Random.Range(-cameraWidth * 0.5f, cameraWidth * 0.5f);
		m_Transform.position = position;
		// Without this, the next UpdateParallax would start from the old stored position and undo
		// the move.
		m_PreviousPosition = position; // force previous position to update
	}
	
	private void OnGameStateChanged() {
	}
	
	
	private void Randomize() {
		// This needs to be disabled on Awake as we are setup here.
		gameObject.SetActive(false);
		
		// Randomizes the scroll speed
		m_ScrollSpeed = -1.0f * (Random.Range(m_MinScrollSpeed, m_MaxScrollSpeed));
		m_CurrentParallaxSpeedVariance = Random.Range(-m_ParallaxScrollSpeedVariance, m_ParallaxScrollSpeedVariance);
		
		if(m_ApplyScrollToSortingOrder) {
			// Nearer layers with a larger parallax factor get a lower order; for example a factor
			// of 0.35 gives an order of -35.
			m_Sprite.SortingOrder = (int)(100.0f * -(m_ParallaxScrollSpeed + m_CurrentParallaxSpeedVariance));
		}
			
		if(m_RandomFlip) {
			m_Sprite.FlipX = Random.Range(0.0f, 1.0f) > 0.5f;
		}
		
		if(m_RandomScale > 0.0f) {
			// Scale falls only between (1 - m_RandomScale) and 1 of the start scale, so a value of
			// 0.2 gives 80 to 100 percent.
			float scale = m_StartScale * (Random.Range(1.0f - m_RandomScale, 1.0f));
			m_Transform.localScale = new Vector3(scale, scale, 1.0f);
		}
		
		if(m_DisableOnTransition) {
			m_Renderer.enabled = !GameController.SharedController.m_LevelComponentManager.IsTransitioning();
		}
		
		bool valid = true;
		
		GameController.AreaType type = GameController.SharedController.CurrentAreaType;
		// An invalid type hides the object, but a non-empty specific list overrides that check
		// completely, so only the specific list counts when both are set.
		if(m_InvalidAreaTypes.Length > 0) {
			for(int i = 0; i < m_InvalidAreaTypes.Length; i ++) {
				if(m_InvalidAreaTypes[i] == type) {
					valid = false;
					break;
				}
			}
		}
		
		if(m_SpecificAreaTypes.Length > 0) {
			valid = false;
			for(int i = 0; i < m_SpecificAreaTypes.Length; i ++) {
				if(type == m_SpecificAreaTypes[i]) {
					valid = true;
					break;
				}
			}
		}
		
		m_ForceOffscreen = !valid;
		
		// Re-enabled every time, so a disabled object that is randomized becomes active again.
		gameObject.SetActive(true);
	}
	
	void OnDrawGizmosSelected() {
		// Recomputes the bounds on every gizmo draw so the wire box follows changes made in the
		// editor.
		m_CalculatedSpriteBounds = false;
		CalculateSpriteBounds();
		
		Gizmos.DrawWireCube(m_SpriteBounds.center, Vector3.Scale(m_SpriteBounds.size, transform.localScale));
	}
}
