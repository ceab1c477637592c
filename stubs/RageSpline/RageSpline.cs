// Stand-in for the RageSpline vector-shape library: a spline through its control points (in the
// object's local space), evaluated for real as a Catmull-Rom curve and returned in world space.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	/// <summary>
	/// The control points, in local space, that the curve passes through in order.
	/// </summary>
	public Vector3[] m_Points = new Vector3[0];

	public Vector3 GetPositionWorldSpace(float t)
	{
		if (m_Points.Length == 0)
		{
			return transform.position;
		}
		int last = m_Points.Length - 1;
		float scaled = Mathf.Clamp01(t) * last;
		int i = Mathf.Min(Mathf.FloorToInt(scaled), Mathf.Max(last - 1, 0));
		float u = scaled - i;
		Vector3 p0 = m_Points[Mathf.Max(i - 1, 0)];
		Vector3 p1 = m_Points[i];
		Vector3 p2 = m_Points[Mathf.Min(i + 1, last)];
		Vector3 p3 = m_Points[Mathf.Min(i + 2, last)];
		Vector3 local = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
		return transform.TransformPoint(local);
	}
}
