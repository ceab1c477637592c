/*
 * Samples the island's RageSpline in world space at even parameter steps, keeping only points that
 * advance at least m_MinVertexDistance in x. Awake turns those points into an EdgeCollider2D in
 * local space. Two ocean meshes are exposed to child renderers. OnEnabled is raised each time the
 * island is enabled so subscribers can reposition.
 */
using UnityEngine;

public class IslandScript : MonoBehaviour 
{
	
	public float m_OceanShadowHeight = 10.0f;
	public float m_OceanProbeXTweak = -10.0f;
	
	public float m_OceanProbeStepRate = 5.0f;
	public float m_MinVertexDistance = 5.0f;
	public float m_ShadowBottomHeightOffset = 0.0f;
	
	OceanScript m_OceanScript;

	public Color m_ShadowColor = new Color(0.0f, 0.0f, 0.0f, 0.2f);
	Color m_ShadowBaseColor = new Color(0.0f, 0.0f, 0.0f, 0.2f);
	
	Mesh m_OceanShadowMesh;
	Mesh m_OceanUnderwaterMesh;
	
	MeshFilter m_IslandMeshFilter;
	RageSpline m_RageSpline;
	Vector3[] m_IslandSplinePoints;
	int m_NumPoints = 0;
	
	Vector3[] shadowVertices;
	Color[] shadowColors;
	int[] shadowTriangles;
	
	Vector3[] causticVertices;
	Vector2[] causticTextureCoords;
	Color[] causticColors;
	int[] causticTriangles;
	
	public delegate void IslandFunction();
	public IslandFunction OnEnabled;
	
	bool m_FirstUpdate = true;
	
	public Mesh OceanShadowMesh { get { return m_OceanShadowMesh; } }
	public Mesh OceanUnderwaterMesh { get { return m_OceanUnderwaterMesh; } }
	
	void Awake()
	{
		m_RageSpline = GetComponent<RageSpline>();
		m_IslandMeshFilter = GetComponent<MeshFilter>();
		
		// An object tagged "Ocean" carrying OceanScript must exist, otherwise Awake throws.
		m_OceanScript = GameObject.FindGameObjectWithTag("Ocean").GetComponent<OceanScript>();
		
		// Mesh width divided by step rate, truncated. For example, a width of 52 with step 5 gives
		// 10, so the array holds 11 points.
		int numOceanPoints = (int)((m_IslandMeshFilter.mesh.bounds.max.x - m_IslandMeshFilter.mesh.bounds.min.x) / m_OceanProbeStepRate);	
		
		m_IslandSplinePoints = new Vector3[numOceanPoints + 1];
		
		CalculateSplinePoints();
		
		EdgeCollider2D edge = gameObject.AddComponent<EdgeCollider2D>();
		
		// Only the first m_NumPoints entries are valid. Entries beyond that are left from
		// allocation.
		Vector2[] points = new Vector2[m_NumPoints];
		
		for(int i = 0; i < m_NumPoints; ++i)
		{
			// Edge collider points are local, so the world-space samples are converted back
			// through this transform.
			points[i] = transform.InverseTransformPoint(m_IslandSplinePoints[i]);
		}
		
		edge.points = points;
	}
	
	
	void OnEnable()
	{
		m_FirstUpdate = true;
		 
		// The delegate stays null when nothing has subscribed, so invoking it unchecked would
		// throw.
		if(OnEnabled != null)
		{
			OnEnabled();
		}
	}

	void CalculateSplinePoints()
	{
		if(m_IslandSplinePoints != null)
		{
			int numOceanPoints = m_IslandSplinePoints.Length;
			
			m_NumPoints = 0;
			
			// This samples Length+1 positions for t from 0 to 1, but at most Length are kept,
			// since a full array no longer passes the checks.
			for(int i = 0; i <= numOceanPoints; ++i)
			{
				// t runs from 0 to 1 in steps of 1/Length.
				Vector3 wavePoint = m_RageSpline.GetPositionWorldSpace((float)i / numOceanPoints);
				// A sample is kept only if it is at least m_MinVertexDistance to the right of the
				// last kept point. Points that move left or fall too close are dropped.
				if(m_NumPoints < numOceanPoints
				  && (m_NumPoints == 0
				  || wavePoint.x - m_IslandSplinePoints[m_NumPoints - 1].x >= m_MinVertexDistance))
				{
					
					m_IslandSplinePoints[m_NumPoints] = wavePoint;
					m_NumPoints++;	
				}
			}
		}
	}
	
	void OnDisable()
	{

	}
}
