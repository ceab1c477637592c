/*
 * Reveals a text mesh's string one character at a time after an initial pause, then shows linked
 * objects and activates the next text in a chain. Awake saves the mesh text and blanks it, and
 * hides the sprite and the linked objects. Update does nothing until the text is active, which
 * OnEnable sets from the auto-activate flag or a preceding text sets through SetActive. Static
 * flags are shared by every instance: one reports that characters are being printed, one counts
 * instant prints, and one marks that the final text has finished.
 */
using UnityEngine;

public class GameTutorialText : MonoBehaviour
{
    public bool m_AutoActivate;
	public GameTutorialText m_NextText;
	/// <summary>
	/// Delay before printing starts, counted in scaled text time.
	/// </summary>
	public float m_InitialPause = 0;
	/// <summary>
	/// Scaled time per character: at 60 fps each frame adds about 0.0208 (1/60 × 1.25), so one
	/// character takes about 12 frames, or about 6 with the button held.
	/// </summary>
	public float m_PrintRate = 0.25f;
	public bool m_InstantPrint;
	public GameObject[] m_LinkedSprites;
	public bool m_IsFinalText;
	public bool m_SupressMouthMovement;
	
	/// <summary>
	/// Full string saved in Awake; the mesh is emptied and refilled from this.
	/// </summary>
	private string m_Text;
	private tk2dTextMesh m_TextMesh;
	private tk2dSprite m_Sprite;
	
	
	private float m_Timer;
	
	private float m_PauseTimer;
	
	/// <summary>
	/// Index of the next character to print; reaching m_Text.Length means the text is finished.
	/// </summary>
	private int m_CurrentIndex;
	private bool m_IsActive;
	
	public static bool m_IsPrinting;
	public static int m_NumQueuedSpeedRequests;
	public static bool m_AdvanceToNextScreen;

	/// <summary>
	/// Multiplier applied to every instance's frame time before the pause and print timers use it.
	/// </summary>
	private static float sm_GlobalTextTimeScale = 1.25f;
	
	void Awake()
	{
		m_TextMesh = GetComponent<tk2dTextMesh>();
		if(m_TextMesh)
		{
			m_Text = m_TextMesh.text;
			m_TextMesh.text = string.Empty;
		}

		m_Sprite = GetComponent<tk2dSprite>();
		if(m_Sprite)
		{
			m_Sprite.renderer.enabled = false;
		}
		
		for(int i = 0; i < m_LinkedSprites.Length; ++i)
		{
			m_LinkedSprites[i].SetActive(false);
		}
	}
	void OnEnable()
	{
        if(m_AutoActivate)
        {
            m_IsActive = true;
        }
        else
        {
		    m_IsActive = false;
        }
	}
	
	public void SetActive()
	{
		m_IsActive = true;
	}

    // Update is called once per frame
    void Update()
    {
		if(m_IsActive)
		{
	    	float deltaTime = Time.deltaTime;

	    	deltaTime *= sm_GlobalTextTimeScale;
			
			// Holding the mouse button or space doubles the step, so both the pause and printing
			// run twice as fast.
			if(Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space))
				deltaTime *= 2.0f;
			
			m_PauseTimer += deltaTime;
			
			if(m_PauseTimer > m_InitialPause)
			{
				// A sprite-only object, with no text mesh, skips printing and goes to the sprite
				// branch below.
				if(m_TextMesh && m_CurrentIndex < m_Text.Length)
				{
					m_Timer += deltaTime;
					if(m_Timer > m_PrintRate)
					{
						if(!m_InstantPrint)
						{
							if(!m_SupressMouthMovement)
							{
								m_IsPrinting = true;
							}
								
							// At most one character is added per frame, and the timer keeps the
							// leftover time for the next character.
							m_TextMesh.text += m_Text[m_CurrentIndex];
							
							m_Timer -= m_PrintRate;
							
							m_CurrentIndex++;
						}
						else
						{
							m_TextMesh.text = m_Text;
							m_CurrentIndex = m_Text.Length;
							m_NumQueuedSpeedRequests++;
						}
							
						if(m_CurrentIndex >= m_Text.Length)
						{
							for(int i = 0; i < m_LinkedSprites.Length; ++i)
							{
								m_LinkedSprites[i].SetActive(true);
							}
							
							if(m_NextText)
							{
								m_NextText.SetActive();
							}
							if(m_IsFinalText)
							{
								m_AdvanceToNextScreen = true;
							}
							
							m_IsPrinting = false;
						}
					}
				}
				else if(m_Sprite)
				{
					// This branch also runs on every later frame for a finished text, so the next
					// text is activated again each frame.
					m_Sprite.renderer.enabled = true;
					if(m_NextText)
					{
						m_NextText.SetActive();
					}
				}
			}
			else
			{
				// During the initial pause the shared printing flag is cleared each frame.
				m_IsPrinting = false;
			}
		}
    }
}
