/*
 * Makes the fish eyes blink at random intervals by swapping between open and closed sprite frames
 * and hiding both pupils while closed. Start finds the pupils by child name and looks up the frame
 * ids, so Update relies on it having run. Each blink also points the left pupil in a new random
 * direction.
 */
using UnityEngine;

[RequireComponent (typeof (tk2dSprite))]
public class TutorialFishEyes : MonoBehaviour
{
	public EyeState m_EyeState;
	public bool m_BlinkingAllowed = true;
	public float m_BlinkTimeMin = 0.1f;
	public float m_BlinkTimeMax = 0.2f;
	public float m_BlinkIntervalMin = 2f;
	public float m_BlinkIntervalMax = 4f;
	private Pupil[] m_Pupils = new Pupil[2];
	private Pupil.Looktype m_DefaultLookType;
	private int[] m_SpriteFrames = new int[(int)EyeState.Max];
	private EyeState m_DefaultEyeState;
	private tk2dSprite m_Sprite;
	private float m_BlinkTimer;
	private float m_BlinkDuration;
	
	
	
	
	void Start()
	{
		m_Sprite = GetComponent<tk2dSprite>();
		
		m_Pupils[0] = transform.Find("Pupil Left").GetComponent<Pupil>();
		m_Pupils[1] = transform.Find("Pupil Right").GetComponent<Pupil>();
		
		m_DefaultLookType = Pupil.Looktype.Player;
		
		// Indexed by EyeState, as SetEyeState looks the frames up by the enum value.
		m_SpriteFrames[(int)EyeState.eyesOpen] = m_Sprite.Collection.GetSpriteIdByName("GoldfishEyes");
		m_SpriteFrames[(int)EyeState.eyesClosed] = m_Sprite.Collection.GetSpriteIdByName("GoldfishEyesClosed");
	}

	void SetEyeState(EyeState newState, bool forceUpdate)
	{ 
		if (m_EyeState != newState || forceUpdate)
		{
			bool closeEyes = (newState == EyeState.eyesClosed);
			
			m_Sprite.SwapSprite(m_SpriteFrames[(int)newState]);
			
			m_Pupils[0].gameObject.SetActive(!closeEyes);
			m_Pupils[1].gameObject.SetActive(!closeEyes);
			
			m_EyeState = newState;
		}
	}
	
	void Update()
	{
		UpdateBlinking();
	}
	
	void UpdateBlinking()
	{
		// When a running blink's countdown ends, the default eye state is restored; that field is
		// not set here, so it holds eyesOpen, the enum's zero value.
		if (m_BlinkDuration > 0f)
		{
			m_BlinkDuration -= Time.deltaTime;
			if (m_BlinkDuration <= 0f)
			{
				SetEyeState(m_DefaultEyeState, false);
			}
		}
		else
		{
			m_BlinkTimer -= Time.deltaTime;
			if (m_BlinkTimer <= 0f)
			{
				// With blinking off the duration stays 0 and the timer simply restarts.
				m_BlinkDuration = 0f;
				
				if (m_BlinkingAllowed)
				{
					m_BlinkDuration = Random.Range(m_BlinkTimeMin, m_BlinkTimeMax);
					
					PickRandomLookDirection();
					
					SetEyeState(EyeState.eyesClosed, false);
				}
				
				// The timer does not run during a blink, so its length adds to the gap: a 0.15 s
				// blink and a 3 s interval leave about 3.15 s before the next.
				m_BlinkTimer = m_BlinkDuration + Random.Range(m_BlinkIntervalMin, m_BlinkIntervalMax);
			}
		}
	}
	
	void PickRandomLookDirection()
	{
		// Each axis is drawn from -1 to 1 and normalized to length 0.9; only the left pupil
		// receives it.
		Vector3 lookDirection = new Vector3(Random.Range(-1f, 1f),
			Random.Range(-1f, 1f), 0.0f);
		lookDirection.Normalize();
		lookDirection *= 0.9f; // The pupils are set back a bit and it looks unnatural when
								// the fish is looking way off to the side.
		
		m_Pupils[0].m_ExplicitLookDirection = lookDirection;
	}
	
	public enum EyeState
	{
		eyesOpen,
		eyesClosed,
		Max
	}
}
