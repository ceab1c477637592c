/*
 * Makes a platform the player can pass through from one side only. Each frame it finds the bottom
 * point of the player's circle collider and tests which side of the line from m_PointA to m_PointB
 * that point lies on, using the sign of the cross product. It then turns collision with both of
 * the player's colliders on or off to match.
 */
using UnityEngine;

public class OneWayPlatform : MonoBehaviour 
{
	public Transform m_PointA = null;
	public Transform m_PointB = null;
	
	private Rigidbody2D m_RigidBody = null;
	private Collider2D m_Collider = null;
	
	private Vector3 m_LocalPosition = Vector3.zero;
	
	public bool m_CollisionsEnabled = true;
	
	void Awake()
	{
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_Collider = collider2D;
		
		m_LocalPosition = transform.localPosition;
	}
	
	void OnEnable()
	{
		m_CollisionsEnabled = true;
	}
	
	void Update()
	{
		if( !GameController.SharedController.PlayerHorse )
		{
			return;
		}
	
		Vector3 posA = m_PointA.transform.position;
		Vector3 posB = m_PointB.transform.position;
		
		float x2 = posB.x;
		float y2 = posB.y;
		float x1 = posA.x;
		float y1 = posA.y;
		
		CircleCollider2D playerCollider = GameController.SharedController.PlayerHorse.CircleCollider as CircleCollider2D;
		Vector3 playerPos = GameController.SharedController.PlayerHorse.transform.TransformPoint(playerCollider.center - new Vector2(0, playerCollider.radius));
		
		float x = playerPos.x;
		float y = playerPos.y;
		
		// The sign is positive when the point lies left of the direction A to B. For A(0,0),
		// B(2,0) and a foot at (1,1), the value is 2·1 − 0 = 2, so collisions are enabled.
		// Mathf.Sign returns 1 for 0, so a point exactly on the line also counts as positive.
		float checkVal = Mathf.Sign((x2 - x1)*(y - y1) - (y2 - y1) * (x - x1));
		bool enableNewCollisions = false;
		
		if( checkVal > 0 )
		{
			enableNewCollisions = true;
		}
		
		if( GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead)
		{
			enableNewCollisions = false;
		}
		
		if( m_CollisionsEnabled != enableNewCollisions )
		{
			// The state flips only when the squared distance to the segment exceeds 0.5, so a foot
			// resting near the line does not toggle the collisions every frame.
			float yFilter = LineDistance2(x, y, x1, y1, x2, y2);
			if( yFilter > 0.5f )
			{
				Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.CircleCollider, !enableNewCollisions);
				Physics2D.IgnoreCollision(m_Collider, GameController.SharedController.PlayerHorse.PolyCollider, !enableNewCollisions);
				m_CollisionsEnabled = enableNewCollisions;
			}
		}
	}
	
	/// <summary>
	/// Projects the point onto the line and clamps the projection parameter to 0..1, giving the
	/// nearest point on the segment. For A(0,0), B(2,0) and (1,1), the parameter is 2/4 = 0.5, the
	/// nearest point is (1,0), and the method returns 1.
	/// </summary>
	float LineDistance2(float x, float y, float x1, float y1, float x2, float y2)
	{
	  // return squared distance from (x,y) to (x1,y1)-(x2,y2).
	  float A = x - x1;
	  float B = y - y1;
	  float C = x2 - x1;
	  float D = y2 - y1;
	
	  float dot = A * C + B * D;
	  float len_sq = C * C + D * D;
	  // For a zero-length segment the parameter stays at −1, so the distance is measured to A.
	  float param = -1;
	  if (len_sq != 0) //in case of 0 length line
	      param = dot / len_sq;
	
	  float xx, yy;
	
	  if (param < 0)
	  {
	    xx = x1;
	    yy = y1;
	  }
	  else if (param > 1)
	  {
	    xx = x2;
	    yy = y2;
	  }
	  else
	  {
	    xx = x1 + param * C;
	    yy = y1 + param * D;
	  }
	
	  float dx = x - xx;
	  float dy = y - yy;
	  return dx * dx + dy * dy;
	}
}
