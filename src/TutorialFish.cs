using UnityEngine;
using System.Collections;

/// <summary>
/// Tutorial host: slides the fish up from an offset, fades the backdrop in, talks through each
/// tutorial screen, then slides back out and leaves for character select.
/// </summary>
public class TutorialFish : MonoBehaviour
{
	public Transform m_Mouth;
	public Transform m_SpeechBubble;
	public bool m_AbsMouthScale;
	public float m_TalkSpeedMin;
	public float m_TalkSpeedMax;
	public float m_TalkScaleMin;
	public float m_TalkScaleMax;
	public float m_SpeechBubbleGrowRate = 1f;
	public float m_SpeechBubbleShrinkRate = 1f;
	public float m_InitialYOffset;
	public float m_InitialDelay;
	public bool m_ShouldTalk;
	public float m_ContinueButtonFlashSpeed;
	public float m_PopupSpeed = 1f;
	public float m_AlphaScale = 1f;
	public Renderer m_Background;
	public GameObject m_AltBackground;
	public TransformOscillator m_LeftFin;
	public TransformOscillator m_RightFin;
	public GameObject m_ContinueButton;
	public GameObject[] m_TutorialScreens;
	
	// Privates
	private Transform m_Transform;
	private Color m_BackgroundColor;
	private Vector3 m_DefaultPosition;
	private float m_SpeechBubbleScale;
	private float m_DefaultOscillationSpeed;
	private float m_ContinueButtonFlashTimer;
	private float m_PopupRatio;
	private bool m_IsTalking;
	private AudioSource m_AudioSource;
	private bool m_HasFinished;
	public int m_CurrentScreen;
	
	
	
	
	
	/// <summary>
	/// Everything starts hidden and offset by m_InitialYOffset; Update eases it back to
	/// m_DefaultPosition once m_InitialDelay runs out.
	/// </summary>
	void Awake()
	{
		m_AudioSource = GetComponent<AudioSource>();
		m_SpeechBubble.transform.localScale = Vector3.zero;
		m_SpeechBubble.gameObject.SetActive(false);
		m_DefaultOscillationSpeed = m_LeftFin.m_Oscillator.m_Speed;
		m_ContinueButton.SetActive(false);
		m_Transform = transform;
		m_DefaultPosition = m_Transform.localPosition;
		
		m_Transform.localPosition = m_DefaultPosition + new Vector3(0f, m_InitialYOffset, 0f);
		
		for (int i=0; i<m_TutorialScreens.Length; ++i)
		{
			m_TutorialScreens[i].SetActive(false);
		}
		
		
		// sharedMaterial is edited, so the alpha change reaches every renderer sharing this
		// material, not just this one.
		m_BackgroundColor = m_Background.sharedMaterial.color;
		m_BackgroundColor.a = 0f;
		m_Background.sharedMaterial.color = m_BackgroundColor;
		
		// Coming from Options shows the alternate background and leaves via FadeToState below;
		// otherwise the fade-out calls SetGameState directly.
		if (GameController.PrevGameState == GameController.GameState.Options)
		{
			m_AltBackground.SetActive(true);
			m_Background.gameObject.SetActive(false);
		}
		else
		{
			m_AltBackground.SetActive(false);
			m_Background.gameObject.SetActive(true);
		}
	}
	
	void Update()
	{
		// Talk is started from Update through this flag so it begins on the frame after the popup
		// reaches full size.
		if (m_ShouldTalk)
		{
			StartCoroutine("Talk");
			m_ShouldTalk = false;
		}
		
		if (m_HasFinished == false)
		{
			if (m_InitialDelay > 0f)
			{
				m_InitialDelay -= Time.deltaTime;
			}
			else if (m_PopupRatio < 1f)
			{
				m_PopupRatio = Mathf.Min(m_PopupRatio + (Time.deltaTime * m_PopupSpeed), 1f);
				
				float eased = MathHelpers.EaseValueOut(m_PopupRatio, 1f);
				
				Vector3 offset = new Vector3(0f, m_InitialYOffset, 0f);
				// With eased at 0 the fish sits at full offset and at 1 it sits at
				// m_DefaultPosition; e.g. offset -5 and eased 0.5 gives default -2.5.
				m_Transform.localPosition = m_DefaultPosition + offset - (offset * eased);
				
				// Also fade in the background
				m_BackgroundColor.a = m_PopupRatio * m_AlphaScale;
				m_Background.sharedMaterial.color = m_BackgroundColor;
				
				if (m_PopupRatio >= 1f)
				{
					m_ShouldTalk = true;
				}
			}
		}
		else if (m_SpeechBubbleScale <= 0f && m_PopupRatio > 0f)
		{
			m_PopupRatio = Mathf.Max(m_PopupRatio - (Time.deltaTime * m_PopupSpeed), 0f);
			
			float eased = MathHelpers.EaseValueOut(m_PopupRatio, 1f);
			
			Vector3 offset = new Vector3(0f, m_InitialYOffset, 0f);
			m_Transform.localPosition = m_DefaultPosition + offset - (offset * eased);
			
			// Also fade out the background
			m_BackgroundColor.a = m_PopupRatio * m_AlphaScale;
			m_Background.sharedMaterial.color = m_BackgroundColor;
			
			// From Options the state change was already handed to FadeToWhite, so it is not
			// repeated here.
			if (m_PopupRatio <= 0f && m_HasFinished && GameController.PrevGameState != GameController.GameState.Options)
			{
				GameController.SharedController.SetGameState(GameController.GameState.CharacterSelect);
			}
		}
		
		if (m_IsTalking)
		{
			m_SpeechBubbleScale += Time.deltaTime * m_SpeechBubbleGrowRate;
			m_SpeechBubbleScale = Mathf.Min(m_SpeechBubbleScale, 1f);
			
			// Growth goes through BounceTime, but shrinking is linear.
			m_SpeechBubble.localScale = Vector3.one * MathHelpers.BounceTime(m_SpeechBubbleScale);
		}
		else
		{
			m_SpeechBubbleScale -= Time.deltaTime * m_SpeechBubbleShrinkRate;
			m_SpeechBubbleScale = Mathf.Max(m_SpeechBubbleScale, 0f);
			
			m_SpeechBubble.localScale = Vector3.one * m_SpeechBubbleScale;
		}
		
		// Check for input
		if (GameTutorialText.m_AdvanceToNextScreen)
		{
			m_ContinueButtonFlashTimer += Time.deltaTime;
			if (m_ContinueButtonFlashTimer > m_ContinueButtonFlashSpeed)
			{
				// Subtracting rather than zeroing keeps the flash period steady when a frame
				// overshoots it.
				m_ContinueButtonFlashTimer -= m_ContinueButtonFlashSpeed;
				m_ContinueButton.SetActive(!m_ContinueButton.activeSelf);
			}
			
			if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
			{
				// Advance to the next screen
				++m_CurrentScreen;
				
				// The screen before the new index is hidden, so screens show one at a time in
				// array order.
				if (m_CurrentScreen < m_TutorialScreens.Length)
				{
					m_TutorialScreens[m_CurrentScreen - 1].SetActive(false);
					m_TutorialScreens[m_CurrentScreen].SetActive(true);
				}
				else
				{
					// Clearing m_IsTalking ends the Talk loop after its current mouth cycle and
					// shrinks the bubble.
					m_IsTalking = false;
					m_HasFinished = true;
					
					if (GameController.PrevGameState == GameController.GameState.Options)
					{
						GameController.SharedController.m_FadeToWhite.FadeToState(GameController.GameState.CharacterSelect);
					}
				}
				
				// Turn off the continue button
				m_ContinueButton.SetActive(false);
				
				// Tell the script to stop advancing to the next screen and wait until a new text queue is available
				GameTutorialText.m_AdvanceToNextScreen = false;
			}
		}
	}
	
	/// <summary>
	/// Each pass is one mouth open-close over half a sine wave (timer 0 to PI) at a random speed
	/// and size.
	/// </summary>
	IEnumerator Talk()
	{
		m_IsTalking = true;
		
		m_SpeechBubble.gameObject.SetActive(true);
		
		// Needs m_CurrentScreen in range; an empty m_TutorialScreens array throws here.
		m_TutorialScreens[m_CurrentScreen].SetActive(true);
		
		while (m_IsTalking)
		{
			if (m_AudioSource.isPlaying == false)
			{
				m_AudioSource.Play();
			}
			// Audio keeps playing muted between cycles; volume is set per frame in the inner loop.
			m_AudioSource.volume = 0f;
			
			float timer = 0f;
			float speed = Random.Range(m_TalkSpeedMin, m_TalkSpeedMax);
			float scale = Random.Range(m_TalkScaleMin, m_TalkScaleMax);
			
			// The first piece of text has been finished, but this coroutine does
			// not stop because it is possible a new sentence has begun to be
			// created.
			// Once the printing text is stopped, m_NumSpeedRequests possibly decrements
			// and if it is 0 then it means a new section of tutorial text has begun to be
			// printed.
			if (GameTutorialText.m_NumQueuedSpeedRequests == 0)
			{
				// No new sentence, text should be printing
				if (GameTutorialText.m_IsPrinting == false)
				{
					// Text is not printing, so the mouth stays still.
					scale = 0f;
				}
			}
			else
			{
				// A faster request! This might have printed text instead!
				// When text pauses, there is no change to m_NumQueuedSpeedRequests
				// but it does change to 0 when printing is finished.
				--GameTutorialText.m_NumQueuedSpeedRequests;
			}
			
			// Fins flap at double speed only while the mouth is moving.
			if (scale > 0f)
			{
				m_LeftFin.m_Oscillator.m_Speed = m_DefaultOscillationSpeed * 2f;
				m_RightFin.m_Oscillator.m_Speed = m_DefaultOscillationSpeed * 2f;
			}
			else
			{
				m_LeftFin.m_Oscillator.m_Speed = m_DefaultOscillationSpeed;
				m_RightFin.m_Oscillator.m_Speed = m_DefaultOscillationSpeed;
			}
			
			while (timer < Mathf.PI)
			{
				timer += Time.deltaTime * speed;
				
				float mouthScale = Mathf.Sin(timer) * scale;
				
				if (m_AbsMouthScale)
				{
					// Without abs the mouth scale stays at or above 1, since sin is non-negative
					// from 0 to PI for positive scale.
					mouthScale = Mathf.Abs(mouthScale);
				}
				
				// The volume is calculated directly from the *requested* talk scale.
				// SFX will continue playing until it has played through completely, even if
				// the player requests to speed through the text.
				// Volume just needs to be relative to the amount requested, so that SFX can sync
				// up when requests are made.
				m_AudioSource.volume = scale * 0.5f;
				
				m_Mouth.localScale = new Vector3(1, 1f + mouthScale, 1);
				
				yield return null;
			}
		}
		
		m_AudioSource.Stop();
		yield return null;
	}
}
