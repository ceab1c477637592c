using UnityEngine;

/*
 * Simple harmonic, elastic smooth follow for stiching multiple UI elements together
 */
public class SmoothFollow : MonoBehaviour {
	
	public Transform m_FollowTransform;
	public float	m_SmoothingFactor = 0.0f;

	
	private Vector3 m_PositionLastFrame = new Vector3();
	
	//cached
	private Transform m_Transform;


	
	private void Awake()
	{
		m_Transform = transform;
	}
	
	
	/// <summary>
	/// Runs after Update so the target has already moved this frame. m_FollowTransform must be
	/// assigned.
	/// </summary>
	private void LateUpdate()
	{
		// keptShare is the share of the current position kept. At timeScale 1 it equals the
		// smoothing factor. At timeScale 0 it is 1, so the object holds still.
		float keptShare = m_SmoothingFactor + ((1 - m_SmoothingFactor)* (1 - Time.timeScale));
		
		m_Transform.position = (m_Transform.position * keptShare)
			+ (m_FollowTransform.position * (1 - keptShare));
	}
}
