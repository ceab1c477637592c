// Stand-in for the game engine's (UnityEngine) Transform: a parent/child hierarchy with local and
// world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, while
	/// Unity's GetChild throws its own exception for a child out of bounds.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		private Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			List<GameObject> before = Scene.ActiveObjects(gameObject);
			if (!ReferenceEquals(m_Parent, null))
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = newParent;
			if (!ReferenceEquals(newParent, null))
			{
				newParent.m_Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = ReferenceEquals(newParent, null) ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			Scene.OnActivationChanged(gameObject, before);
		}

		private static float Divide(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { return ReferenceEquals(m_Parent, null) ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		/// <summary>
		/// Here GetChild only indexes the child list, so it gives no Unity-style out-of-bounds
		/// error.
		/// </summary>
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string path) { return Find(path); }

		public Vector3 position
		{
			get { return ReferenceEquals(m_Parent, null) ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(m_Parent, null) ? localRotation : m_Parent.rotation * localRotation; }
			set { localRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return ReferenceEquals(m_Parent, null) ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
			return ReferenceEquals(m_Parent, null) ? local : m_Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = ReferenceEquals(m_Parent, null) ? point : m_Parent.InverseTransformPoint(point);
			Vector3 unrotated = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(Divide(unrotated.x, localScale.x), Divide(unrotated.y, localScale.y), Divide(unrotated.z, localScale.z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
	}
}
