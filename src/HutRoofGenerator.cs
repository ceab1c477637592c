/*
 * Builds a roof mesh in Awake as a strip of quads, one between each pair of neighbouring segments,
 * and assigns it to the MeshFilter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class HutRoofGenerator : MonoBehaviour
{
	[Serializable]
	public class RoofSegment {
		public float width;
		public float height;
	}
	
	public List<RoofSegment> m_RoofSegments;
	
	public float m_TextureXScale = 1.0f;
	public float m_RoofHeight;
	
	public bool m_SaveMesh;
	public string m_MeshName;
	
	Mesh m_Mesh;
	
	private void Awake()
	{
        GenerateMesh();   
	}
	
	// Use this for initialization
	void GenerateMesh () {
		m_Mesh = new Mesh();
		m_Mesh.name = m_MeshName;
		
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color32> colors = new List<Color32>();
		
		List<int> triangles = new List<int>();
		
		float width = 0.0f;
		
		// Each quad spans segment i-1's width. Its bottom edge runs from that segment's height to
		// the next segment's height, and its top edge is m_RoofHeight higher. The last segment
		// only supplies a height, and with fewer than two segments the mesh is empty.
		for(int i=1; i<m_RoofSegments.Count; i++) {
			
			RoofSegment segmentA = m_RoofSegments[i - 1];
			RoofSegment segmentB = m_RoofSegments[i];
			
			// With segments (width 2, height 0) and (width 3, height 1) and roof height R, the
			// first quad is (0,0), (2,1), (0,R), (2,R+1).
			verts.Add(new Vector3(width, segmentA.height));
			verts.Add(new Vector3(width + segmentA.width, segmentB.height));
			verts.Add(new Vector3(width, m_RoofHeight + segmentA.height));				
			verts.Add(new Vector3(width + segmentA.width, m_RoofHeight + segmentB.height));
			
			// U is x times m_TextureXScale, so the texture repeats along the roof; V is 0 at the
			// bottom and 1 at the top.
			uvs.Add(new Vector2(width * m_TextureXScale, 0.0f));
			uvs.Add(new Vector2((width + segmentA.width) * m_TextureXScale, 0.0f));
			uvs.Add(new Vector2(width * m_TextureXScale, 1.0f));
			uvs.Add(new Vector2((width + segmentA.width) * m_TextureXScale, 1.0f));
			
			colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);
			
			// The indices point into the four vertices just added: bottom-left, bottom-right,
			// top-left, top-right.
			int totalVerts = verts.Count;
			
			// two triangles
			triangles.Add(totalVerts - 4);
			triangles.Add(totalVerts - 3);
			triangles.Add(totalVerts - 2);
			triangles.Add(totalVerts - 2);
			triangles.Add(totalVerts - 3);
			triangles.Add(totalVerts - 1);
			
			width += segmentA.width;
		}
		
		m_Mesh.vertices = verts.ToArray();
		m_Mesh.colors32 = colors.ToArray();
		m_Mesh.uv = uvs.ToArray();
		m_Mesh.triangles = triangles.ToArray();
		
		m_Mesh.Optimize();
		
		m_Mesh.RecalculateBounds();
		m_Mesh.RecalculateNormals();
		
		GetComponent<MeshFilter>().mesh = m_Mesh;
	}
	
	void Update () {
		
	}
}
