using UnityEngine;

public class Vine : MonoBehaviour
{
	public float m_HeightScale = 1.0f;
	public float m_TimeScale = 1.0f;
	public float m_OffsetScale = 1.0f;
	
	Transform m_Transform;
	MeshFilter m_MeshFilter;
	Vector3[] m_OriginalVertices;
	Vector3[] m_CurrentVertices;
	
	Bounds m_SpriteBounds;
	
	float m_InverseMeshHeight;
	float m_BoundsMaxY;

	void Awake()
	{
		m_MeshFilter = GetComponent<MeshFilter>();
		// Reading mesh gives this object its own copy of the mesh asset, which it then bends
		// alone.
		m_OriginalVertices = new Vector3[m_MeshFilter.mesh.vertexCount];
		m_CurrentVertices = new Vector3[m_MeshFilter.sharedMesh.vertexCount];
		
		m_MeshFilter.sharedMesh.vertices.CopyTo(m_OriginalVertices, 0);
		m_MeshFilter.sharedMesh.vertices.CopyTo(m_CurrentVertices, 0);
		
		m_Transform = transform;
	}

#region START
	// Use this for initialization
	void Start () 
	{
		m_SpriteBounds = m_MeshFilter.sharedMesh.bounds;
	
		// This is infinite if the mesh has zero height.
		m_InverseMeshHeight = 1.0f / (m_SpriteBounds.max.y - m_SpriteBounds.min.y);
		
		//This is used to solve the bug on mesh out of camera view port
		Bounds bounds = m_MeshFilter.sharedMesh.bounds;
		bounds.Expand(new Vector3(bounds.size.x * 3.0f, 0.0f, 0.0f));
		m_MeshFilter.sharedMesh.bounds = bounds;
		
		// More importantly before we can change the vertices we must also mark the current mesh to be dynamic!
		// call this before you start modifying a mesh for maximum performance
		m_MeshFilter.sharedMesh.MarkDynamic();
		
		m_BoundsMaxY = m_SpriteBounds.max.y;
		
	}
#endregion

	#region ENABLE/DISABLE
	
	void OnEnable()
	{
		// Sets the pose right away so a re-enabled vine does not show a stale frame. If OnEnable
		// runs before Start, the max y and height fields are still zero.
		UpdateAnimation();
	}
	
	#endregion
	
	void Update()
	{
		// The null check lets this run before the GameController exists.
		if(GameController.SharedController && GameController.SharedController.WobblesEnabled)
		{
			UpdateAnimation();
		}
	}
	
	void UpdateAnimation()
	{
		float time = Time.time;
		
		for(int i = 0, len = m_CurrentVertices.Length; i < len; ++i)
		{
			Vector3 newPos = m_OriginalVertices[i];
			
			// Influence is measured from the top down, so the top stays pinned and the hanging end
			// swings the most (exponent 1.5).
			float influence = Mathf.Pow((m_BoundsMaxY - newPos.y) * m_InverseMeshHeight, 1.5f);

			// The phase depends on height and on the vine's local y, so each part of the vine and
			// each vine sways out of step, like a travelling wave.
			float heightOffset = (newPos.y + m_Transform.localPosition.y) * m_HeightScale;
			
			newPos.x += Mathf.Sin(time * m_TimeScale + heightOffset) * m_OffsetScale * influence;
			
			m_CurrentVertices[i] = newPos;
		}
		
		m_MeshFilter.sharedMesh.vertices = m_CurrentVertices;
	}
}
