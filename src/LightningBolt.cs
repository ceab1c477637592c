/*
 * Moves a sprite outward from its starting local position along a random direction, fading it in
 * and out. A distance factor falls at m_MovementSpeed per second, and Update maps it to an offset
 * and an alpha. Randomize picks a new direction and restarts the factor at 1.
 */
#region Header

using UnityEngine;


#endregion

//----------------------------------------------------------------------------
// Component for the lightning bolts in the meadow scene
public class LightningBolt : MonoBehaviour 
{
	#region Exposed members
	
	public float m_MinDistance;
	public float m_MaxDistance;
	public float m_FadeOutDist = 1.0f;
	public float m_StartingSpeedOffset;
	public float m_MovementSpeed = 1.0f;
	public float m_DefaultAlpha = 1.0f;
	
	#endregion
	
	#region Hidden members
	
	private tk2dSprite m_Sprite;

	private Transform m_Transform;
	private Vector3 m_DefaultPosition;
	
	private Vector2 m_AngleVector;
	private float m_DistanceFactor;
	private bool m_FirstUpdate;
	
	#endregion
	
	#region Unity Callbacks
	
	//----------------------------------------------------------------------------
	// Use this for initialization
	void Awake()
	{
		m_DistanceFactor = m_StartingSpeedOffset;
		m_Transform = transform;
		m_DefaultPosition = m_Transform.localPosition;
		m_Sprite = GetComponent<tk2dSprite>();
		
		Randomize();
	}
	
	//----------------------------------------------------------------------------
	// Randomize the starting position and angle of the bolt
	void Randomize()
	{
		// Only with no player horse or a Magnet power-up; otherwise the factor keeps falling below
		// zero and the alpha clamps to 0.
		if(GameController.SharedController.PlayerHorse == null || GameController.SharedController.PlayerHorse.PowerUpState == ChestScript.PowerupType.Magnet)
		{
			m_DistanceFactor = 1f;
			
			float lAngle = Random.Range(0f, 2 * Mathf.PI);
			float lSin = Mathf.Sin(lAngle);
			float lCos = Mathf.Cos(lAngle);
			m_AngleVector = new Vector2(lCos, lSin);
			
			// Subtracting 90 degrees turns the sprite's local up axis along m_AngleVector.
			m_Transform.localEulerAngles = new Vector3(0f, 0f, lAngle * 180 / Mathf.PI - 90f);
			m_FirstUpdate = false;
		}
	}
	
	//----------------------------------------------------------------------------
	void OnEnable()
	{
		m_DistanceFactor = m_StartingSpeedOffset;
		Randomize();
		// Set after Randomize, which clears it, so the Update call below draws the new placement
		// at alpha 0.
		m_FirstUpdate = true;
		Update();
	}

	//----------------------------------------------------------------------------
	// Update is called once per frame
	void Update()
	{
		m_DistanceFactor -= Time.deltaTime * m_MovementSpeed;
		
		if(m_DistanceFactor < 0f)
		{
			Randomize();
		}
		
		// Factor 1 gives m_MaxDistance and 0 gives m_MinDistance; with 2 and 6, factor 0.5 gives
		// 4.
		float lDistance = m_MinDistance + (m_MaxDistance - m_MinDistance) * m_DistanceFactor;
		
		Vector3 lOffset = m_AngleVector * lDistance;
		m_Transform.localPosition = m_DefaultPosition + lOffset;
		
		
		Color lColor = Color.white;
		
		
		// With m_FadeOutDist 1, factor 0.9 gives alpha 0.9 and factor 0.25 gives 0.25.
		if(m_DistanceFactor > 0.5f)
		{
			lColor.a = m_DefaultAlpha * Mathf.Clamp01(1f - (m_DistanceFactor - 0.8f) / m_FadeOutDist);
		}
		else
		{
			lColor.a = m_DefaultAlpha * Mathf.Clamp01(m_DistanceFactor / m_FadeOutDist);
		}
		
		if(m_FirstUpdate)
		{
			lColor.a = 0f;
		}
		
		if(lColor != m_Sprite.color)
		{
			m_Sprite.color = lColor;
		}
	}
	#endregion
}
