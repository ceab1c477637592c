/*
 * Places this object's children evenly on a circle that spins about Z. The circle's radius and the
 * children's scale grow toward full size while the player horse is not dead, and shrink back once
 * it is.
 */
using System.Linq;
using UnityEngine;

public class CoinRing : MonoBehaviour {

	public float m_SpinSpeed;
	public float m_ActivationSpeed = 1.0f;
	public float m_DeactivationSpeed = 1.0f;
	public float m_Radius;
	
	private float m_Angle, m_ActualRadius;
	private Transform m_Transform;
	private int m_NumChildren;
	private float m_ActiveRatio;
	private Vector3 m_DefaultScale;
	
	private void Awake () {
		m_Transform = transform;
		m_NumChildren = m_Transform.childCount;
		// Every child is scaled from the first child's starting scale, so Awake needs at least one
		// child.
		m_DefaultScale = m_Transform.GetChild(0).localScale;
	}
	
	private void Update () {
		if (GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
			m_ActiveRatio = Mathf.Min(1.0f, m_ActiveRatio + Time.deltaTime * m_ActivationSpeed);
		else
			m_ActiveRatio = Mathf.Max(0.0f, m_ActiveRatio - Time.deltaTime * m_DeactivationSpeed);
		
		UpdateRadius();
		
		m_Angle += Time.deltaTime * m_SpinSpeed;
		m_Transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_Angle);
	}
	
	private void OnEnable () {
		m_ActiveRatio = 0.0f;
		UpdateRadius();
	}	
	
	private void UpdateRadius () {
		float actualRadius = m_Radius * m_ActiveRatio;
			
		if (m_ActualRadius != actualRadius) {
			for (int i = 0; i < m_NumChildren; i++) {
				// Children are spaced 2π/n apart, starting at the top. With four children, child 1
				// sits at angle π/2, which is (1,0) times the radius.
				float angle = 2 * Mathf.PI / m_NumChildren * i;
				Transform child = m_Transform.GetChild(i);
				child.localPosition = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0.0f) * actualRadius;
				child.localScale = m_DefaultScale * m_ActiveRatio;
			}
			
			m_ActualRadius = actualRadius;
		}
	}
}
