/*
 * Makes a chained sprite hop in place after an initial delay, then wait a random time and hop
 * again. The jump sprite and eye show during each hop and hide between hops.
 */
using UnityEngine;

public class UnaChained : MonoBehaviour {
	
	public GameObject m_EyeSprite;
	
	public bool m_TutorialVersion = false;
	
	public float m_JumpHeight = 1.0f;
	public float m_JumpSpeed = 1.0f;
	
	public float m_JumpRandomMin = 0.5f;
	public float m_JumpRandomMax = 1.0f;
	
	public float m_InitialDelay = 0.0f;
	
	private Transform m_Transform;
	
	private tk2dSprite m_Sprite;
	
	private bool m_IsHopping = true;
	
	private Vector3 m_InitialPosition;
	private float m_HopTimer = 0.0f;
	
	private float m_NextHopTimer = 0.0f;
	
	private int m_JumpSprite;
	private int m_DefaultSprite;
	
	// Use this for initialization
	void Awake () {
		m_Transform = transform;
		m_InitialPosition = m_Transform.localPosition;
		m_Sprite = GetComponent<tk2dSprite>();
		m_DefaultSprite = m_Sprite.spriteId;
		
		if (m_TutorialVersion)
		{
			m_JumpSprite = m_Sprite.Collection.GetSpriteIdByName("UniChainedFrontend");
		}
		else
		{
			m_JumpSprite = m_Sprite.Collection.GetSpriteIdByName("UniChained");
			}
	}
	
	void Update () {
		
		if (m_InitialDelay > 0)
		{
			m_InitialDelay -= Time.deltaTime;
		
			return;
		}
		
		if (m_IsHopping)
		{
			m_HopTimer += Time.deltaTime * m_JumpSpeed;
		
			// The absolute sine gives two bounces for each cycle of 2π. At m_JumpSpeed 1, a cycle
			// takes about 6.3 seconds.
			float heightOffset = Mathf.Abs(Mathf.Sin(m_HopTimer)) * m_JumpHeight;
			m_Transform.localPosition = m_InitialPosition + new Vector3(0, heightOffset, 0);
		
			if (m_HopTimer > Mathf.PI * 2)
			{
				m_IsHopping = false;
				m_Sprite.SwapSprite(m_DefaultSprite);
				m_EyeSprite.SetActive(false);
				m_NextHopTimer = Random.Range(m_JumpRandomMin, m_JumpRandomMax);
			}
		}
		else
		{
			// Between hops the timer is held at zero and the sprite at its starting spot, so the
			// next hop starts from the ground.
			m_HopTimer = 0;
			m_Transform.localPosition = m_InitialPosition;
		}
		
		// When this countdown reaches zero, the next hop begins on the following frame.
		if (m_NextHopTimer > 0)
		{
			m_NextHopTimer -= Time.deltaTime;
		
			if (m_NextHopTimer <= 0)
			{
				m_IsHopping = true;
				m_EyeSprite.SetActive(true);
				m_Sprite.SwapSprite(m_JumpSprite);
			}
		}
	}
}
