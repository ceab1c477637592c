/*
 * Slides each listed object sideways by how far this object sits from the camera in x, giving
 * layers parallax at their own speeds. Awake records each object's starting local position and the
 * half-width of the combined render bounds. Update turns the camera offset into a pan amount from
 * -1 to 1 and offsets each object from its start by that amount times its speed.
 */
using UnityEngine;

public class PannedParallax : MonoBehaviour {

	[System.Serializable]
	public struct PannedObject
	{
		public Transform transform;
		public float parallaxSpeed;
		/// <summary>
		/// Overwritten in Awake with the transform's local position, so inspector values are
		/// replaced.
		/// </summary>
		public Vector3 initialPosition;
	}

	public PannedObject[] m_PannedObjects;
	
	private Transform m_Transform;
	private float m_ComponentWidth;
	
	/// <summary>
	/// value from -1 to 1 representing how far to the left
	/// or right the background has been panned
	/// </summary>
	public float m_PanAmount;
	public float m_PanScalar = 1;

	// Use this for initialization
	void Awake () 
	{
		for(int i = 0; i < m_PannedObjects.Length; i++)
		{
			m_PannedObjects[i].initialPosition = m_PannedObjects[i].transform.localPosition;
		}
		
		m_Transform = transform;

		// Combines this object's renderer bounds with those of its direct children only; extents.x
		// is half the total width.
		Bounds renderBounds = renderer.bounds;
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if(t.renderer != null)
				renderBounds.Encapsulate(t.renderer.bounds);
		}

		m_ComponentWidth = renderBounds.extents.x;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(GameController.SharedController)
		{
			float cameraPos = GameController.SharedController.GameCameraTransform.position.x;
			float pos = m_Transform.position.x;
			float centerOffset = pos - cameraPos;
			
			// Example: camera width 20 and half-width 10 give a divisor of 25, so an object 12.5
			// right of the camera pans 0.5.
			float panAmount = centerOffset / (GameController.SharedController.CameraWidth + m_ComponentWidth*0.5f);
			m_PanAmount = Mathf.Clamp(panAmount, -1, 1);
		}
		else
		{
			// Without a controller the inspector value is used, only clamped.
			m_PanAmount = Mathf.Clamp(m_PanAmount, -1, 1);
		}
		
		for(int i = 0; i < m_PannedObjects.Length; i++)
		{
			float speed = m_PannedObjects[i].parallaxSpeed * m_PanScalar;
			// Example: pan 0.5, speed 4 and scalar 1 put the object 2 units right of its start; y
			// and z do not change.
			m_PannedObjects[i].transform.localPosition = m_PannedObjects[i].initialPosition + new Vector3(m_PanAmount * speed, 0, 0);
		}
	}
}
