using UnityEngine;

/// <summary>
/// Each physics step that the living player's rigidbody touches this collider, pushes it by m_Force
/// scaled by the step time, optionally only while its x speed is below m_StationaryMinSpeed.
/// </summary>
public class HorseRaise : MonoBehaviour {
	
	public Vector2 m_Force = Vector2.zero;

	public bool m_OnlyWhenStationary = false;
	public float m_StationaryMinSpeed = 1.0f;
	
	private void OnCollisionStay2D(Collision2D collision)
	{
		if (collision.rigidbody == GameController.SharedController.PlayerRigidBody
			&& GameController.SharedController.PlayerHorse.CurrentControlState != Horse.ControlState.Dead)
		{
			if (!m_OnlyWhenStationary || GameController.SharedController.PlayerHorse.CurrentVelocity.x < m_StationaryMinSpeed)
			{
				GameController.SharedController.PlayerRigidBody.AddForce(m_Force * Time.fixedDeltaTime);
			}
		}
	}
}
