/*
 * Keeps an object floating on the ocean surface. Each frame it samples the ocean height at the
 * object's left edge, centre and right edge, and turns the left-to-right slope into a tilt. It
 * smooths both the tilt and the height towards their targets. The result is written through the
 * Rigidbody2D when one exists, and through the Transform otherwise. Attached bodies are moved
 * along with it, keeping the offsets they had in Awake, and touching a trigger can start a wobble
 * oscillator whose offset is added to the angle.
 */
using UnityEngine;

public class OceanObject : MonoBehaviour 
{
	public float m_ObjectWidth = 1.0f;
	public float m_HeightScalar = 1.0f;
	
	public float m_RotationScalar = 1.0f;
	public float m_MaxAngle = 10.0f;
	
	public float m_AngleFilterFactor = 0.1f;
	public float m_HeightFilterFactor = 0.1f;
	
	public float m_YOffset = 0.0f;
	public float m_AngleOffset = 0.0f;
	
	public bool m_WobbleOnTouch = false;
	public bool m_SfxOnTouch = false;
	public bool m_IncludeSplash = true;
	public Oscillator m_WobbleOscillator = null;
	public Rigidbody2D[] m_AttachedBodies = null;
	
	public bool m_UnaConditional = false;
	
	/// <summary>
	/// One entry per attached body, holding that body's position relative to this object in Awake,
	/// so the bodies keep their layout as the object bobs.
	/// </summary>
	private Vector3[] m_InitialAttachOffsets = null;
	private Rigidbody2D m_Rigidbody = null;
	private Transform m_Transform = null;
	private OceanScript m_Ocean = null;
	
	private float m_Rotation = 0.0f;
	
	private void Awake()
	{
		m_Transform = transform;
		m_Rigidbody = GetComponent<Rigidbody2D>();
		// Relies on m_AttachedBodies being assigned, because its length sizes the offset array.
		m_InitialAttachOffsets = new Vector3[m_AttachedBodies.Length];
		for (int i = 0; i < m_AttachedBodies.Length; i++) {
			m_InitialAttachOffsets[i] = m_AttachedBodies[i].transform.position - m_Transform.position;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		m_Ocean = OceanScript.Instance;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Until an ocean instance is found, the object neither moves nor advances its wobble.
		if (m_Ocean != null)
		{
			m_WobbleOscillator.Update(Time.deltaTime);
			UpdateHeight(false);
		}
	}
	
	/// <summary>
	/// With instant set, both filter factors become 1, so the object snaps straight to its target
	/// pose instead of easing towards it.
	/// </summary>
	void UpdateHeight(bool instant)
	{
		Vector3 newPosition = m_Transform.position;
		
		float halfWidth = m_ObjectWidth * 0.5f;
		
		float xPosition = newPosition.x;
		float heightLeft = m_Ocean.GetHeightAtPoint(xPosition - halfWidth, m_IncludeSplash);
		
		float heightMid = m_Ocean.GetHeightAtPoint(xPosition, m_IncludeSplash);
		// The Y offset is added before m_HeightScalar, so the scalar multiplies the offset as
		// well.
		heightMid += m_YOffset;
		
		float heightRight = m_Ocean.GetHeightAtPoint(xPosition + halfWidth, m_IncludeSplash);
		
		float angleRads = MathHelpers.GetYRotFromVec(new Vector2(m_ObjectWidth, heightRight - heightLeft));
		
		heightMid *= m_HeightScalar;
		
		float angleDegs = angleRads * Mathf.Rad2Deg;
		angleDegs *= m_RotationScalar;
		angleDegs = Mathf.Clamp(angleDegs, -m_MaxAngle, m_MaxAngle);
		
		float angleFactor = instant ? 1.0f : m_AngleFilterFactor * Time.timeScale;
		// Exponential smoothing: with a factor of 0.1 and a timeScale of 1, a stored 0 degrees
		// moving towards a target of 10 becomes 1 degree this frame.
		float newRotation = m_Rotation * (1.0f - angleFactor) + angleFactor * angleDegs;
		
		if (m_Rigidbody) {
			// The wobble and angle offset are added only at output, so m_Rotation holds the pure
			// filtered angle for the next frame.
			m_Rigidbody.MoveRotation(newRotation + m_WobbleOscillator.Offset + m_AngleOffset);
		} else {
			m_Transform.localRotation = Quaternion.Euler(0, 0, newRotation + m_WobbleOscillator.Offset + m_AngleOffset);
		}
		
		for (int i = 0; i < m_AttachedBodies.Length; i++) {
			// Attached bodies follow the tilt and the wobble but not m_AngleOffset.
			m_AttachedBodies[i].MoveRotation(newRotation + m_WobbleOscillator.Offset);
		}
		
		m_Rotation = newRotation;
		
		float factor = instant ? 1.0f : m_HeightFilterFactor * Time.timeScale;
		newPosition.y = newPosition.y * (1.0f - factor) + factor * heightMid;
		
		if (m_UnaConditional && GameController.SharedController.SelectedHorse == GameController.HorseType.Una)
		{
			// The drop is applied after the height filter, so it is not smoothed.
			newPosition.y -= 200.0f;
		}
		
		if (m_Rigidbody) {
			m_Rigidbody.MovePosition(newPosition);
		} else {
			m_Transform.position = newPosition;
		}
		
		for (int i = 0; i < m_AttachedBodies.Length; i++) {
			m_AttachedBodies[i].MovePosition(newPosition + m_InitialAttachOffsets[i]);
		}
	}
	
	void OnEnable()
	{
		// OnEnable can run before Start, so the ocean is looked up here too.
		if (!m_Ocean)
		{
			m_Ocean = OceanScript.Instance;
		}
		// Seeds the filter from the current angle. When the ocean exists, the instant update that
		// follows overwrites it.
		m_Rotation = m_Transform.localEulerAngles.z + m_AngleOffset;
		if (m_Ocean != null)
		{
			UpdateHeight(true);
		}
	}
	
	public void ForceWobble()
	{
		m_WobbleOscillator.Active = true;
	}
	
	void OnTriggerEnter2D(Collider2D collision)
	{
		if (m_WobbleOnTouch && GameController.SharedController != null)
		{
			if( m_SfxOnTouch )
			{
				SFXManager.SharedManager.PlaySFX( ref SFXManager.SharedManager.m_BuoyHit );
			}
			ForceWobble();
		}
	}
}
