/*
 * Shows one of the parent island's ocean meshes, shadow or underwater as chosen by m_MeshType.
 * Each time the island is enabled, it sets its local x to cancel the parent's world x scaled by
 * its own local scale.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class IslandMeshRendererScript : MonoBehaviour
{
	public enum MeshType : int
	{
		Shadow,
		Underwater,
	}
	
	public MeshType m_MeshType = MeshType.Shadow;
	
	IslandScript m_Island;
	Mesh m_Mesh;
	Transform m_Transform;
	
	void Awake()
	{
		m_Transform = transform;
		// The parent must carry an IslandScript, or this line throws.
		m_Island = m_Transform.parent.GetComponent<IslandScript>();
		
		m_Island.OnEnabled += UpdatePosition;
	}
	
	void UpdatePosition()
	{
		Vector3 newPos = transform.localPosition;
		// For example, with the parent at world x 20 and local scale x 1, the local x becomes -20.
		newPos.x = -m_Transform.parent.position.x * m_Transform.localScale.x;

		m_Transform.localPosition = newPos;
	}
	
	// Use this for initialization
	void Start () 
	{
		switch(m_MeshType)
		{
			case MeshType.Shadow:
				// This is a shared-mesh assignment, so the island's mesh object itself is
				// displayed, not a copy.
				GetComponent<MeshFilter>().sharedMesh = m_Island.OceanShadowMesh;
			break;
			
			case MeshType.Underwater:
				GetComponent<MeshFilter>().sharedMesh = m_Island.OceanUnderwaterMesh;			
			break;
		}
	}
	

}
