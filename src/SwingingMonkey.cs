/*
 * Points a rope piece at its parent object each frame while the parent monkey hangs. Once the
 * monkey's m_IsFalling is set, it switches to a swing driven by an oscillator. A hidden or missing
 * parent resets the rotation to zero.
 */
using UnityEngine;

public class SwingingMonkey : MonoBehaviour
{
	public				Transform			m_ParentObject;
	public				float				m_Angle;					// Angle of the rope
	public				bool				m_Invert				= false;
	public				SwingingMonkeyBody	m_ParentMonkey;
	public				Oscillator			m_FallOscillator;

	private				Transform			m_Transform;
	private				Renderer			m_ParentRenderer;

	private void Awake()
	{
		m_Transform				= transform;

		if (m_ParentObject)
		{
			m_ParentRenderer	= m_ParentObject.renderer;
		}
	}

	private void Update()
	{
		if (!m_ParentMonkey.m_IsFalling )
		{
			if (m_ParentObject && m_ParentRenderer.enabled)
			{
				Vector3 dir = m_ParentObject.transform.position - m_Transform.position;
				dir.z = 0.0f;
				dir.Normalize ();

				// The angle is measured from +Y: a parent directly to the right, dir (1,0), gives
				// -90, turning local up toward it.
				m_Angle = -Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;

				if (m_Invert)
				{
					m_Angle += 180.0f;
				}

				m_Transform.eulerAngles = new Vector3(0.0f, 0.0f, m_Angle);
			}
			else
			{
				m_Transform.eulerAngles = Vector3.zero;
			}
		}
		else
		{
			m_FallOscillator.Update (Time.deltaTime);

			m_Transform.localEulerAngles = new Vector3 (0.0f, 0.0f, m_FallOscillator.Offset);
		}
	}
}
