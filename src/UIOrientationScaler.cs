/*
 * Scales the object's x and y by m_LandscapeScale when the screen is wider than it is tall, and by
 * m_PortraitScale otherwise, always relative to the scale it had in Awake. It reapplies this for
 * three frames each time it is enabled.
 */
using UnityEngine;
using System.Collections;

public class UIOrientationScaler : MonoBehaviour 
{
	public float m_PortraitScale = 1.0f;
	public float m_LandscapeScale = 1.0f;
	
	private Transform m_Transform;
	private Vector3 m_InitialScale;
	
	private void Awake ()
	{
		m_Transform = transform;
		// Captured before any scaling so the factors never compound; e.g. (2, 2, 1) with a
		// landscape factor of 0.5 becomes (1, 1, 1).
		m_InitialScale = m_Transform.localScale;
		UpdateOrientation ();
	}
	
	private void OnEnable ()
	{
		StartOrientationUpdate ();
	}
	
	private void StartOrientationUpdate ()
	{
		if (gameObject.activeInHierarchy)
		{
			StopAllCoroutines ();
			StartCoroutine(UpdateOrientationCoroutine ());
		}
	}
	
	private IEnumerator UpdateOrientationCoroutine ()
	{
		int loop = 0;
		while (loop < 3)
		{
			UpdateOrientation ();
			yield return null;
			loop++;
		}
	}
	
	private void UpdateOrientation ()
	{
		// A square screen counts as portrait.
		DeviceOrientation orientation = (Screen.width > Screen.height) ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
		Vector3 newScale = m_Transform.localScale;
		switch (orientation)
		{
		case DeviceOrientation.LandscapeLeft:
		case DeviceOrientation.LandscapeRight:
			newScale = m_InitialScale * m_LandscapeScale;
			break;
		case DeviceOrientation.Portrait:
		case DeviceOrientation.PortraitUpsideDown:
			newScale = m_InitialScale * m_PortraitScale;
			break;
		}
		newScale.z = m_Transform.localScale.z;
		m_Transform.localScale = newScale;
	}
}
