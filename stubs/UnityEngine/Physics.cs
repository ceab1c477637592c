// Stand-in for the game engine's (UnityEngine) 2D physics: bodies integrate velocity and gravity in
// fixed steps; when two enabled colliders first overlap (circles exactly, other shapes by their
// bounds) the engine's enter messages are sent, and stay messages while they keep touching. As in
// the engine, a trigger needs a body on one side and a collision a moving (non-kinematic) one.
// There is no collision response; a distance joint holds like a rope, other joints only keep
// their settings.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force,
		Impulse
	}

	public class Rigidbody2D : Component
	{
		private Vector2 m_Force;
		private float m_Torque;
		private bool m_HasMovePosition;
		private Vector2 m_MovePosition;
		private bool m_HasMoveRotation;
		private float m_MoveRotation;

		public Vector2 velocity;
		public float angularVelocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool isKinematic;
		public bool fixedAngle;

		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse)
			{
				velocity += force / mass;
			}
			else
			{
				m_Force += force;
			}
		}

		public void AddTorque(float torque) { m_Torque += torque; }

		public void AddForceAtPosition(Vector2 force, Vector2 position)
		{
			AddForce(force);
			Vector2 arm = position - (Vector2)transform.position;
			AddTorque(arm.x * force.y - arm.y * force.x);
		}

		public void MovePosition(Vector2 position)
		{
			m_HasMovePosition = true;
			m_MovePosition = position;
		}

		public void MoveRotation(float angle)
		{
			m_HasMoveRotation = true;
			m_MoveRotation = angle;
		}

		internal void Step(float dt)
		{
			Transform t = transform;
			if (m_HasMovePosition || m_HasMoveRotation)
			{
				if (m_HasMovePosition)
				{
					t.position = new Vector3(m_MovePosition.x, m_MovePosition.y, t.position.z);
				}
				if (m_HasMoveRotation)
				{
					t.rotation = Quaternion.Euler(0f, 0f, m_MoveRotation);
				}
				m_HasMovePosition = m_HasMoveRotation = false;
			}
			else if (!isKinematic)
			{
				velocity += (Physics2D.gravity * gravityScale + m_Force / mass) * dt;
				velocity *= 1f / (1f + drag * dt);
				t.position += (Vector3)(velocity * dt);
				if (!fixedAngle)
				{
					// Torque is divided by mass here and turned into degrees per second. Unity
					// divides it by the body's moment of inertia, which comes from its colliders'
					// shapes, so the same torque gives a different spin rate.
					angularVelocity += m_Torque / mass * Mathf.Rad2Deg * dt;
					angularVelocity *= 1f / (1f + angularDrag * dt);
					t.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * t.rotation;
				}
			}
			m_Force = Vector2.zero;
			m_Torque = 0f;
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody2D body = t.GetComponent<Rigidbody2D>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The world-space box around the shape.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Vector2[] corners = LocalCorners();
				Bounds b = new Bounds(transform.TransformPoint(corners[0]), Vector3.zero);
				foreach (Vector2 corner in corners)
				{
					b.Encapsulate(transform.TransformPoint(corner));
				}
				Vector3 c = b.center;
				b.center = new Vector3(c.x, c.y, 0f);
				Vector3 s = b.size;
				b.size = new Vector3(s.x, s.y, 0f);
				return b;
			}
		}

		internal abstract Vector2[] LocalCorners();
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public Vector2 center;

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}

		internal override Vector2[] LocalCorners()
		{
			// These are the corners of the circle's local square, which bounds then transforms. A
			// rotated circle therefore gets a box up to about 1.41 times wider than the circle,
			// while Unity keeps a circle's bounds tight to its scaled radius.
			return new Vector2[] { center - Vector2.one * radius, center + Vector2.one * radius, center + new Vector2(radius, -radius), center + new Vector2(-radius, radius) };
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public Vector2 center;

		internal override Vector2[] LocalCorners()
		{
			Vector2 h = size * 0.5f;
			return new Vector2[] { center - h, center + h, center + new Vector2(h.x, -h.y), center + new Vector2(-h.x, h.y) };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		internal override Vector2[] LocalCorners() { return points; }
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		internal override Vector2[] LocalCorners() { return points; }
	}

	public struct ContactPoint2D
	{
		public Vector2 point;
		public Vector2 normal;
		public Collider2D collider;
		public Collider2D otherCollider;
	}

	public class Collision2D
	{
		public Collider2D collider;
		public Rigidbody2D rigidbody;
		public GameObject gameObject;
		public ContactPoint2D[] contacts;
		public Vector2 relativeVelocity;
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public Vector2 anchor;
		public Vector2 connectedAnchor;
	}

	public class DistanceJoint2D : Joint2D
	{
		public float distance = 1f;

		/// <summary>
		/// Keeps the two anchors no further apart than the distance, as a rope: the moving body is
		/// pulled back and loses its speed away from the other.
		/// </summary>
		internal void Constrain()
		{
			Rigidbody2D own = GetComponent<Rigidbody2D>();
			if (!enabled || own == null || connectedBody == null || !connectedBody.gameObject.activeInHierarchy)
			{
				return;
			}
			bool ownMoves = !own.isKinematic;
			Rigidbody2D moving = ownMoves ? own : connectedBody;
			if (moving.isKinematic)
			{
				return;
			}
			Vector2 fixedPoint = ownMoves ? (Vector2)connectedBody.transform.TransformPoint(connectedAnchor) : (Vector2)transform.TransformPoint(anchor);
			Vector2 movingPoint = ownMoves ? (Vector2)transform.TransformPoint(anchor) : (Vector2)connectedBody.transform.TransformPoint(connectedAnchor);
			Vector2 offset = movingPoint - fixedPoint;
			float length = offset.magnitude;
			if (length <= distance || length < 1e-5f)
			{
				return;
			}
			Vector2 direction = offset / length;
			moving.transform.position -= (Vector3)(direction * (length - distance));
			float outward = Vector2.Dot(moving.velocity, direction);
			if (outward > 0f)
			{
				moving.velocity -= direction * outward;
			}
		}
	}

	public class HingeJoint2D : Joint2D
	{
	}

	public static class Physics2D
	{
		private static readonly HashSet<long> sm_Ignored = new HashSet<long>();
		private static HashSet<long> sm_Touching = new HashSet<long>();

		public static Vector2 gravity = new Vector2(0f, -9.81f);

		private static long Key(Collider2D a, Collider2D b)
		{
			long ia = a.GetHashCode();
			long ib = b.GetHashCode();
			return ia < ib ? (ia << 32) | (uint)ib : (ib << 32) | (uint)ia;
		}

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
		{
			if (ignore)
			{
				sm_Ignored.Add(Key(collider1, collider2));
			}
			else
			{
				sm_Ignored.Remove(Key(collider1, collider2));
			}
		}

		internal static void Step(float dt)
		{
			List<Collider2D> colliders = new List<Collider2D>();
			foreach (GameObject go in Scene.sm_GameObjects.ToArray())
			{
				if (!go.activeInHierarchy || !go.InScene)
				{
					continue;
				}
				Rigidbody2D body = go.GetComponent<Rigidbody2D>();
				if (body != null)
				{
					body.Step(dt);
				}
				foreach (DistanceJoint2D joint in go.GetComponents<DistanceJoint2D>())
				{
					joint.Constrain();
				}
				foreach (Collider2D c in go.GetComponents<Collider2D>())
				{
					if (c.enabled)
					{
						colliders.Add(c);
					}
				}
			}
			Rigidbody2D[] bodies = new Rigidbody2D[colliders.Count];
			Bounds[] boxes = new Bounds[colliders.Count];
			for (int i = 0; i < colliders.Count; ++i)
			{
				bodies[i] = colliders[i].attachedRigidbody;
				boxes[i] = colliders[i].bounds;
			}
			HashSet<long> touching = new HashSet<long>();
			for (int i = 0; i < colliders.Count; ++i)
			{
				for (int j = i + 1; j < colliders.Count; ++j)
				{
					Collider2D a = colliders[i];
					Collider2D b = colliders[j];
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || !boxes[i].Intersects(boxes[j]) || !Overlap(a, b))
					{
						continue;
					}
					long key = Key(a, b);
					if (sm_Ignored.Contains(key))
					{
						continue;
					}
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !IsDynamic(bodies[i]) && !IsDynamic(bodies[j]))
					{
						continue;
					}
					touching.Add(key);
					bool entered = !sm_Touching.Contains(key);
					// A trigger pair gets only OnTriggerEnter2D, once, when it starts touching.
					// Unlike Unity, no OnTriggerStay2D or OnTriggerExit2D is sent, and no
					// OnCollisionExit2D is sent when a collision pair separates.
					if (trigger)
					{
						if (entered)
						{
							SendTrigger(a, b, bodies[i]);
							SendTrigger(b, a, bodies[j]);
						}
					}
					else
					{
						string message = entered ? "OnCollisionEnter2D" : "OnCollisionStay2D";
						// The single contact point is the midpoint of the two bounding-box
						// centres, and the normal runs between the two objects' positions. Unity
						// reports points and normals from the actual overlap of the shapes.
						Vector2 point = (Vector2)(boxes[i].center + boxes[j].center) * 0.5f;
						SendCollision(a, b, bodies[i], bodies[j], point, message);
						SendCollision(b, a, bodies[j], bodies[i], point, message);
					}
				}
			}
			sm_Touching = touching;
		}

		private static bool IsDynamic(Rigidbody2D body) { return body != null && !body.isKinematic; }

		private static bool Overlap(Collider2D a, Collider2D b)
		{
			CircleCollider2D ca = a as CircleCollider2D;
			CircleCollider2D cb = b as CircleCollider2D;
			if (ca != null && cb != null)
			{
				float r = ca.WorldRadius + cb.WorldRadius;
				return (ca.transform.TransformPoint(ca.center) - cb.transform.TransformPoint(cb.center)).sqrMagnitude <= r * r;
			}
			return true;
		}

		private static void Deliver(Collider2D self, Rigidbody2D body, string message, object value)
		{
			if (!Object.IsAlive(self) || !self.gameObject.activeInHierarchy)
			{
				return;
			}
			Scene.Send(self.gameObject, message, value);
			if (body != null && body.gameObject != self.gameObject)
			{
				Scene.Send(body.gameObject, message, value);
			}
		}

		private static void SendTrigger(Collider2D self, Collider2D other, Rigidbody2D body)
		{
			Deliver(self, body, "OnTriggerEnter2D", other);
		}

		private static void SendCollision(Collider2D self, Collider2D other, Rigidbody2D body, Rigidbody2D otherBody, Vector2 point, string message)
		{
			Collision2D collision = new Collision2D();
			collision.collider = other;
			collision.rigidbody = otherBody;
			collision.gameObject = other.gameObject;
			ContactPoint2D contact = new ContactPoint2D();
			contact.point = point;
			contact.normal = ((Vector2)(self.transform.position - other.transform.position)).normalized;
			contact.collider = self;
			contact.otherCollider = other;
			collision.contacts = new ContactPoint2D[] { contact };
			Vector2 mine = body != null ? body.velocity : Vector2.zero;
			Vector2 theirs = otherBody != null ? otherBody.velocity : Vector2.zero;
			collision.relativeVelocity = theirs - mine;
			Deliver(self, body, message, collision);
		}
	}
}
