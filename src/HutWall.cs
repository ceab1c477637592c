/*
 * Maps a wall onto one quadrant of a 2x2 texture layout by halving the first four UVs and shifting
 * them by index: 0 bottom-left, 1 right, 2 top, 3 top-right.
 */
using UnityEngine;

public class HutWall : MonoBehaviour 
{
	public int m_WallIndex = 0;
	
	[ExecuteInEditMode]
	void Awake()
	{
       Mesh mesh = GetComponent<MeshFilter>().mesh;
       Vector2[] uv = mesh.uv;
		
		float uDelta = 0.0f;
		float vDelta = 0.0f;
		
		switch(m_WallIndex)
		{
			case 1:
				uDelta = 0.5f;
			break;
			
			case 2:
				vDelta = 0.5f;
			break;
			
			case 3:
				uDelta = 0.5f;
				vDelta = 0.5f;
			break;
		}

		// For example, with index 3, UV (1,1) becomes (0.5,0.5) plus (0.5,0.5), which is (1,1).
		for(int i = 0; i < 4; ++i)
		{
			uv[i] *= 0.5f;
			uv[i].x += uDelta;
			uv[i].y += vDelta;
			
		}
		
       mesh.uv = uv;
	}
}
