/*
 * On screens with width over height at most 1.5, such as 4:3, moves the object once on wake and
 * can resize it.
 */
using UnityEngine;

public class AspectRatioFix : MonoBehaviour
{
	public Vector3 m_43Offset;
	public float m_43Scale;
	public bool m_ExplicitPosition;
	
	void Awake()
	{
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		
		if (aspectRatio <= 1.5f)
		{
			if (m_ExplicitPosition)
			{
				transform.localPosition = m_43Offset;
			}
			else
			{
				transform.localPosition += m_43Offset;
			}
			
			// A zero scale keeps the scale set in the scene.
			if (m_43Scale != 0f)
			{
				transform.localScale = new Vector3(m_43Scale, m_43Scale, 1f);
			}
		}
	}
}
