/*
 * On Start, copies the shared mesh from m_Parent's MeshFilter into this object's MeshFilter, so
 * both draw the same mesh asset; without a parent or a parent filter, nothing changes.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
//----------------------------------------------------------------------------
public class InstanceRenderer : MonoBehaviour
{
	public GameObject m_Parent;
	
	
	//----------------------------------------------------------------------------
	// Use this for initialization
	void Start ()
	{
		if(m_Parent)
		{
			MeshFilter lFilter = m_Parent.GetComponent<MeshFilter>();
			if(lFilter)
			{
				GetComponent<MeshFilter>().sharedMesh= lFilter.sharedMesh;
			}
		}
	}
}
